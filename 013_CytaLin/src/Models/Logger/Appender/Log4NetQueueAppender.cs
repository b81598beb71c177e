/*
 * An appender that keeps recent log events in a bounded FixedSizeQueue instead of writing them. It
 * formats them with its Layout only when GetBufferedItemsAsStrings is called, so a Layout must be
 * set by then; Log4Net assigns the shared pattern layout.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CytaLin.Models.Logger.Helper;
using log4net.Appender;
using log4net.Core;

namespace CytaLin.Models.Logger.Appender
{
    public class Log4NetQueueAppender : AppenderSkeleton
    {
        protected FixedSizeQueue<LoggingEvent> _loggingEventsQueue;

        public virtual FixFlags Fix
        {
            get => m_fixFlags;
            set => m_fixFlags = value;
        }
        
        protected FixFlags m_fixFlags = FixFlags.All;

        public Log4NetQueueAppender(int limit = 50) : base()
        {
            _loggingEventsQueue = new FixedSizeQueue<LoggingEvent>(limit);
        }

        public virtual LoggingEvent[] GetBufferedItems()
        {
            return _loggingEventsQueue.ToArray();
        }

        public virtual List<string> GetBufferedItemsAsStrings()
        {
            var items = new List<string>();
            var loggingEvents = GetBufferedItems();
            foreach (var loggingEvent in loggingEvents)
            {
                using (var writer = new StringWriter())
                {
                    Layout.Format(writer, loggingEvent);
                    items.Add(writer.ToString());
                }
            }

            return items;
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            // Fixing all volatile data now (message, thread, properties) keeps the later
            // formatting from reading values that changed after the event was logged.
            loggingEvent.Fix = Fix;
            _loggingEventsQueue.Enqueue(loggingEvent);
        }
    }
}
