using System;

namespace CowCardAxim {
    /// <summary>
    /// Exception which can be thrown by CowCacheManager.add(...)
    /// </summary>
    public class CowCacheException : Exception {
        /// <summary>
        /// Each exception here derives directly from Exception and carries only a message, so
        /// callers must catch each type by name.
        /// </summary>
        public CowCacheException(string message) : base(message) { }
    }

    /// <summary>
    /// Exception which can be thrown by CowCacheManager.fillWithCommandlists(...)
    /// </summary>
    public class CommandlistException : Exception {
        public CommandlistException(string message) : base(message) { }
    }

    /// <summary>
    /// Exception which occurs when checking a file resided on the flash card.
    /// </summary>
    public class LicenseException : Exception {
        public LicenseException(string message) : base(message) { }
    }

    /// <summary>
    /// Like the others, built from a message alone, with no inner exception.
    /// </summary>
    public class VersionException : Exception {
        public VersionException(string message) : base(message) { }
    }

    /// <summary>
    /// Exception which is thrown when the pcc old access table becomes full.
    /// </summary>
    public class PCCAccessTableException : Exception {
        public PCCAccessTableException(string message) : base(message) { }
    }
}
