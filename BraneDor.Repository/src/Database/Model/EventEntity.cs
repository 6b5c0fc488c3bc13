using System;

namespace BraneDor.Repository.Database.Model
{
    /// <summary>
    /// A logged event: a row of the EventEntity table.
    /// </summary>
    public class EventEntity : IEventEntity
    {
        public long Id { get; set; }

        public string Type { get; set; }

        public DateTime EventDate { get; set; }

        public string EntityId { get; set; }

        public string EntityType { get; set; }

        public string User { get; set; }

        public string Comments { get; set; }
    }
}
