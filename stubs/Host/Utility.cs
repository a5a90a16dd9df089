// Stand-in for the host framework (not the real host): tool messages, tool exceptions and log categories.
using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.PCM.Utility.Logging
{
    /// <summary>Message category (the host's spellings, all in use).</summary>
    public enum Category
    {
        Debug,
        ERROR,
        Error,
        Event,
        INFORMATIOM,
        Important,
        Information,
        Warning,
        error,
        info
    }
}

namespace DRAVEVIO.PCM.Utility.Exceptions
{
    /// <summary>
    /// A message to the host's output: constructing one writes it to the console and keeps it in <see cref="Messages"/>.
    /// </summary>
    public class PCMToolMessage
    {
        /// <summary>Every message posted so far, oldest first.</summary>
        public static readonly List<PCMToolMessage> Messages = new List<PCMToolMessage>();

        public PCMToolMessage(string message, Category category)
            : this(message, category, null, null)
        {
        }

        public PCMToolMessage(string message, Category category, string source, string objectCaption)
        {
            Message = message;
            Category = category;
            Source = source;
            ObjectCaption = objectCaption;
            Messages.Add(this);
            Console.WriteLine(ToString());
        }

        public string Message { get; }

        public Category Category { get; }

        public string Source { get; }

        public string ObjectCaption { get; }

        public override string ToString()
        {
            string text = "[" + Category + "] " + Message;
            if (!string.IsNullOrEmpty(Source) || !string.IsNullOrEmpty(ObjectCaption))
                text += " (" + Source + ": " + ObjectCaption + ")";
            return text;
        }
    }

    /// <summary>
    /// A tool error reported to the host: constructing one posts it as a <see cref="PCMToolMessage"/>.
    /// </summary>
    public class PCMToolException : Exception
    {
        public PCMToolException(Exception inner)
            : base(inner.Message, inner)
        {
            Category = Category.Error;
            new PCMToolMessage(inner.GetType().Name + ": " + inner.Message, Category);
        }

        public PCMToolException(string message, Category category)
            : base(message)
        {
            Category = category;
            new PCMToolMessage(message, category);
        }

        public Category Category { get; }
    }
}
