using System;

namespace MusicManager.Objects
{
    /// <summary>
    /// A named set of favorite radio stations (a station may belong to several sets).
    /// Two sets are the same set when their names match, whatever the case.
    /// </summary>
    public class PlaylistSet
    {
        #region Properties

        public string Name { get; set; }

        #endregion

        #region Constructors

        public PlaylistSet()
        {
            this.Name = string.Empty;
        }

        #endregion

        #region Overriden

        public override bool Equals(object obj)
        {
            try
            {
                PlaylistSet other = obj as PlaylistSet;
                if (other == null)
                    return false;

                return string.Equals(this.GetKey(), other.GetKey());
            }
            catch (Exception ex)
            {
                Logger.LogException("50e4312e-a460-444f-819d-57501fab5925", ex);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return this.GetKey().GetHashCode();
        }

        public override string ToString()
        {
            return this.Name;
        }

        #endregion

        #region Helpers

        private string GetKey()
        {
            return (this.Name ?? string.Empty).ToUpper();
        }

        #endregion
    }
}
