/*
 * Carries at most one autostart entry plus any exceptions raised while producing it. A result may
 * hold an item, errors, both, or neither.
 */
#region

using System;
using System.Collections.Generic;
using VelneRa.Interfaces;

#endregion

namespace VelneRa.Models
{
    public class OneResult<T> where T : IAutostartEntry
    {
        public OneResult()
        {
            // Errors starts as an empty list so producers can Add to it at once. HasErrors still
            // checks for null because the setter can replace the list.
            this.Errors = new List<Exception>();
        }

        public T Item
        {
            get; set;
        }

        public List<Exception> Errors
        {
            get; set;
        }

        public bool HasErrors
        {
            get
            {
                return this.Errors != null && this.Errors.Count > 0;
            }
        }
        public bool HasItem
        {
            get
            {
                return this.Item != null;
            }
        }
    }
}
