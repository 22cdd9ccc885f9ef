// Replaces Rebex.Mime.Headers (paid licence, not used): message ids and the header collection, over MimeKit.
using System.Collections.Generic;
using System.Linq;

namespace Rebex.Mime.Headers
{
    /// <summary>A message or content id, held without angle brackets.</summary>
    public class MessageId
    {
        public MessageId() { }

        public MessageId(string id) { Id = string.IsNullOrEmpty(id) ? null : id.Trim().TrimStart('<').TrimEnd('>'); }

        public string Id { get; private set; }

        public static explicit operator MessageId(string id) { return new MessageId(id); }

        public override string ToString() { return Id == null ? "" : "<" + Id + ">"; }
    }

    /// <summary>The ids of an In-Reply-To header.</summary>
    public class MessageIdCollection : List<MessageId>
    {
        public override string ToString() { return string.Join(" ", this.Select(m => m.ToString())); }
    }

    /// <summary>The headers of a message, read and added through the underlying MimeKit list.</summary>
    public class MimeHeaderCollection
    {
        private readonly MimeKit.HeaderList naglowki;

        internal MimeHeaderCollection(MimeKit.HeaderList headers) { naglowki = headers; }

        /// <summary>The raw value of the first header of that name, or null.</summary>
        public string GetRaw(string name)
        {
            return naglowki.Contains(name) ? naglowki[name] : null;
        }

        public void Add(string name, string value) { naglowki.Add(name, value); }
    }
}
