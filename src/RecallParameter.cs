/*
 * Holds what a recall path yields once a derived parser fills it in; the base sets nothing, so
 * each value stays at its default until a subclass writes it.
 */
namespace Pelvevel.Messaging.RecallService {
    /// <summary>
    /// What every recall parameter parser extracts from a recall path.
    /// </summary>
    public abstract class RecallParameter {
        /// <summary>
        /// Protected so derived parsers write them directly; only five have public getters below,
        /// the rest are visible to subclasses alone.
        /// </summary>
        protected int _commCellNumber;
        protected int _groupNumber;
        protected int _afileNumber;
        protected long _afileOffset;
        protected string _fileGuid;
        protected string _originalPath;
        protected string _appGuid;
        protected int _appId;
        protected string _itemName;
        protected long _itemKey;

        public string FileGuid {
            get { return _fileGuid; }
        }

        public string OriginalPath {
            get { return _originalPath; }
        }

        public string AppGuid {
            get { return _appGuid; }
        }

        public int AppId {
            get { return _appId; }
        }

        public int CommCellNumber {
            get { return _commCellNumber; }
        }
    }
}
