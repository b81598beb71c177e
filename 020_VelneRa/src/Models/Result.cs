using System;
using System.Collections.Generic;
using VelneRa.Interfaces;

namespace VelneRa.Models
{
    /// <summary>
    /// Used to save the results of a file search
    /// </summary>
    public class Result<T> where T : IAutostartEntry
    {
        // Constructor.
        public Result()
        {
            Items = new List<T>();
            Errors = new List<Exception>();
        }

        /// <summary>
        /// Items and Errors have public setters and may be set to null, which is why the flags
        /// below test for null.
        /// </summary>
        public List<T> Items { get; set; }

        public List<Exception> Errors { get; set; }

        public bool HasErrors => Errors != null && (Errors.Count > 0);
        public bool HasItems => Items != null && (Items.Count > 0);
    }
}
