// Replacement for the SmartFoxServer 2X C# client API (Sfs2X): the requests the game sends.
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests
{
    public interface IRequest
    {
        SFSObject Message { get; }   // what goes on the wire (see Sfs2X.Util.Protocol)
    }

    public class ExtensionRequest : IRequest
    {
        /// <summary>
        /// The room argument is ignored, so the message names no room; the library's request sends
        /// the room's id to reach a room extension.
        /// </summary>
        public ExtensionRequest(string extCmd, ISFSObject parameters, Room room = null)
        {
            Message = new SFSObject();
            Message.PutUtfString("t", "ext");
            Message.PutUtfString("c", extCmd);
            Message.PutSFSObject("d", parameters ?? new SFSObject());
        }

        public SFSObject Message { get; private set; }
    }

    public class LoginRequest : IRequest
    {
        public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters = null)
        {
            Message = new SFSObject();
            Message.PutUtfString("t", "login");
            Message.PutUtfString("n", userName ?? "");
            Message.PutUtfString("p", password ?? "");
            Message.PutUtfString("z", zoneName ?? "");
            if (parameters != null) Message.PutSFSObject("d", parameters);
        }

        public SFSObject Message { get; private set; }
    }
}
