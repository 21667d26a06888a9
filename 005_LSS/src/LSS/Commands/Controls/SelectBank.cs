/*
 * An undoable edit action that selects a bank by index, holding both the target index and the bank
 * that was selected before. Callers read and set the target through the integer parameter ID or
 * through the BankIndex property, which raises change notifications. RememberOrigValue copies the
 * view model's current SelBankIndex into the stored original. Copy and Clone carry both indices
 * over. Saving writes one BankIndex element, and loading takes it back from the command node's
 * children. The action is kept out of statistics.
 */
using System.Xml;
using LSS.Data;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;
using FenbeRa.Xml;
using ReactiveUI;

namespace LSS.Commands.Controls
{
    [ByteMarker(1)]
    [ByteTag(0)]
    public sealed class SelectBank : EditAction
    {
        /// <summary>
        /// Parameter ID that GetIntValue and SetIntValue use to address the bank index.
        /// </summary>
        const int ParamBankIndex = 0;

        /// <summary>
        /// -1 means no bank is chosen, and Clear resets to it.
        /// </summary>
        int _bankIndex = -1;
        /// <summary>
        /// Filled by RememberOrigValue from SelBankIndex and carried through Copy together with the
        /// target index.
        /// </summary>
        int _origBankIndex = -1;

        public SelectBank()
        {
            IncludeInStatistics = false;
        }

        public SelectBank(int bankIndex)
        {
            IncludeInStatistics = false;
            _bankIndex = bankIndex;
        }

        public sealed override string TypeName => "SelectBank";
        public override string DisplayName => "Select Bank";
        public override ActionKind ActionType => ActionKind.Select;

        public int BankIndex
        {
            get => _bankIndex;
            // An unchanged value returns early, so no notifications fire. Otherwise the derived
            // BankIndexPlusOne is notified too, because it has no setter of its own.
            set
            {
                if( _bankIndex == value )
                    return;

                _bankIndex = value;
                this.RaisePropertyChanged( "BankIndex" );
                this.RaisePropertyChanged( "BankIndexPlusOne" );
            }
        }

        /// <summary>
        /// One-based display form: index 2 shows as 3, and the unset -1 shows as 0.
        /// </summary>
        public int BankIndexPlusOne => _bankIndex + 1;

        public override void Clear()
        {
            base.Clear();
            _bankIndex = -1;
            _origBankIndex = -1;
        }

        public override void Copy(EditAction srcIn)
        {
            base.Copy(srcIn);

            var src = srcIn as SelectBank;

            // The as-cast gives null for any other action type, so this dereference then throws
            // NullReferenceException.
            _bankIndex = src!._bankIndex;
            _origBankIndex = src._origBankIndex;
        }

        public override EditAction Clone()
        {
            var ret = new SelectBank();
            ret.Copy( this );
            return ret;
        }

        public override int GetIntValue(int paramTypeID)
        {
            switch( paramTypeID )
            {
                case ParamBankIndex: return _bankIndex;
            }

            // An unknown ID returns -1, the same value as an unset bank.
            return -1;
        }

        public override bool SetIntValue(int paramTypeID, int value)
        {
            switch( paramTypeID )
            {
                // Goes through the property so that listeners are notified.
                case ParamBankIndex: BankIndex = value; return true;
            }

            return false;
        }

        public override void RememberOrigValue(MainViewModel time)
        {
            _origBankIndex = time.SelBankIndex;
        }

        public override bool IsCompatibleWith(EditAction cmdIn)
        {
            var cmd = cmdIn as SelectBank;
            // Any SelectBank counts as compatible, whatever its bank index.
            return ( cmd != null );
        }

        public override bool IsOrigValue(MainViewModel time)
        {
            return time.SelBankIndex != _bankIndex;
        }

        public override void Save(XmlSaveFile xmlSave, XmlElement parentElement)
        {
            XmlUtils.AppendElement( xmlSave.XmlDoc, parentElement, "BankIndex", _bankIndex.ToString() );
        }

        public override bool Load(XmlLoadFile xmlLoad, XmlNode commandNode)
        {
            XmlNode? paramsNode = null;
            int ret = 0;
            foreach( XmlNode node in commandNode.ChildNodes )
            {
                paramsNode = node;

                // Each child is tried as a BankIndex element in the range 0..int.MaxValue, and
                // children that fail are skipped.
                if( !XmlUtils.TryToLoadInt( paramsNode, "BankIndex", 0, int.MaxValue, ref _bankIndex ) )
                    continue;

                ++ret;
            }

            // Succeeds only when exactly one child loaded, so no match fails and two loaded
            // BankIndex elements fail as well.
            return ret == 1;
        }
    }
}
