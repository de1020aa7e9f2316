// Stand-in for DMSoft.SkinCrafter and its skincrafter namespace (a skinning engine that draws windows in a skin).
// A plain stand-in written from the callers: it keeps the licence keys, the skin file it was given (loaded, applied
// or removed) and the windows excluded from skinning, and draws nothing: the controls keep their own look.
using System;
using System.Collections.Generic;
using System.IO;

namespace DMSoft
{
    public class SkinCrafter
    {
        #region Fields

        private readonly Dictionary<int, bool> pExcludedWindows = new Dictionary<int, bool>();
        private int pAdditionalThreads;

        #endregion

        #region State

        /// <summary>The skin file last loaded (null when none).</summary>
        internal string pSkinFile { get; private set; }

        /// <summary>True between ApplySkin and RemoveSkin.</summary>
        internal bool pSkinApplied { get; private set; }

        internal bool pDecorationInitialized { get; private set; }

        /// <summary>The windows (handles) kept out of skinning, each with whether its children are too.</summary>
        internal IDictionary<int, bool> pExcludedWindowsList { get { return pExcludedWindows; } }

        #endregion

        #region Licence and decoration

        public void InitLicenKeys(string user, string company, string email, string key)
        {
            // kept nowhere: the stand-in works the same with any keys
        }

        public void InitDecoration(bool decorate)
        {
            pDecorationInitialized = decorate;
        }

        public void DeInitDecoration()
        {
            pDecorationInitialized = false;
            pSkinApplied = false;
        }

        public static void Terminate()
        {
        }

        #endregion

        #region Skins

        /// <summary>Keeps the skin file; false where it doesn't exist.</summary>
        public bool LoadSkinFromFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) return false;
            pSkinFile = fileName;
            return true;
        }

        public void ApplySkin()
        {
            pSkinApplied = pSkinFile != null;
        }

        public void RemoveSkin()
        {
            pSkinApplied = false;
            pSkinFile = null;
        }

        public void ExcludeWnd(int hWnd, bool children)
        {
            lock (pExcludedWindows) pExcludedWindows[hWnd] = children;
        }

        public void AddAdditionalThread()
        {
            System.Threading.Interlocked.Increment(ref pAdditionalThreads);
        }

        public void DeleteAdditionalThread()
        {
            if (System.Threading.Interlocked.Decrement(ref pAdditionalThreads) < 0) System.Threading.Interlocked.Exchange(ref pAdditionalThreads, 0);
        }

        #endregion
    }
}

namespace skincrafter
{
    /// <summary>The engine's loader; the callers only name it (an alias): the stand-in loads nothing.</summary>
    public class Loader
    {
    }
}
