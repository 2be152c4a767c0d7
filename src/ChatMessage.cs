/*
 * Holds one chat line: date, sender and message text plus the pixel size measured when it was
 * added, exposed through read-only properties.
 */
using UnityEngine;

public class ChatMessage
{
        /// <summary>
        /// Kept exactly as given and never parsed here.
        /// </summary>
        protected string date;
        protected string message;
        protected string sender;
        protected Vector2 size;

        /// <summary>
        /// Argument order is date, sender, message, width, height; w and h become size.x and
        /// size.y.
        /// </summary>
        public ChatMessage(string d, string s, string m, float w, float h)
        {
                date = d;
                message = m;
                sender = s;
                size = new Vector2(w, h);
        }

        public string Date
        {
                get
                {
                        return date;
                }
        }

        public string Message
        {
                get
                {
                        return message;
                }
        }

        public float Height
        {
                get
                {
                        return size.y;
                }
        }

        public float Width
        {
                get
                {
                        return size.x;
                }
        }

        public string Sender
        {
                get
                {
                        return sender;
                }
        }
}
