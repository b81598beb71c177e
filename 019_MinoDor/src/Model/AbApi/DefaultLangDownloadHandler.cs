/*
 * Handles a language-download event with empty Prepare and ExecuteInternal, and Validate always
 * returns true. It also keeps a list of file paths that callers can read and fill.
 */
using AbApi.Models;
using System.Collections.Generic;

namespace MinoDor.Model.AbApi
{
    public class DefaultLangDownloadHandler : AbApiEventHandler
    {
        private List<string> _newFilesWereLoadedToTheFollowingPaths = null;
        /// <summary>
        /// Only this getter creates the list, and only on the first read. The field starts null, so
        /// callers never get null from this property.
        /// </summary>
        public List<string> NewFilesWereLoadedToTheFollowingPaths
        {
            get
            {
                // Every later read returns the same list, so paths that callers add are kept
                // between reads.
                if (_newFilesWereLoadedToTheFollowingPaths == null)
                    _newFilesWereLoadedToTheFollowingPaths = new List<string>();
                return _newFilesWereLoadedToTheFollowingPaths;
            }
        }

        public override void Prepare()
        {
        }

        public override bool Validate()
        {
            return true;
        }

        public override void ExecuteInternal()
        {
        }

        private void CheckIfLanguageFilesWereUpdated()
        {

        }
    }
}
