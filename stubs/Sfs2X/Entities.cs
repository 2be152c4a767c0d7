// Replacement for the SmartFoxServer 2X C# client API (Sfs2X): User, Room and user variables as the client sees them.
using System.Collections.Generic;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Entities
{
    public class User
    {
        private readonly Dictionary<string, UserVariable> variables = new Dictionary<string, UserVariable>();

        public User(int id, string name, bool isItMe)
        {
            Id = id;
            Name = name;
            IsItMe = isItMe;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
        public bool IsItMe { get; private set; }
        // Client-side only: never sent to the server.
        public Dictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();

        public UserVariable GetVariable(string name)
        {
            UserVariable v;
            return variables.TryGetValue(name, out v) ? v : null;
        }

        internal void SetVariable(UserVariable v) { variables[v.Name] = v; }
    }

    /// <summary>
    /// This Room keeps only a user list with lookups by id and name, while the library's Room also
    /// has room variables, capacity and flags such as IsGame.
    /// </summary>
    public class Room
    {
        private readonly List<User> users = new List<User>();

        public Room(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }

        public User GetUserById(int id) { lock (users) return users.Find(u => u.Id == id); }
        public User GetUserByName(string name) { lock (users) return users.Find(u => u.Name == name); }

        internal void AddUser(User u) { lock (users) if (!users.Contains(u)) users.Add(u); }
        internal void RemoveUser(User u) { lock (users) users.Remove(u); }
    }
}

namespace Sfs2X.Entities.Variables
{
    public class UserVariable
    {
        public UserVariable(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
        public bool GetBoolValue() { return (bool)Value; }
    }
}
