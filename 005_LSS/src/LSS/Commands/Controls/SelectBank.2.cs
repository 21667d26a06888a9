/*
 * Changes the selected bank index held in ActionContext as an undoable, mergeable command.
 * RememberOrigValue records the current selection so that InvExecute can restore it after Execute
 * has replaced it. IsCreateAction is true only when the selection would change, and CanMerge
 * accepts any other SelectBank. The index comes from the constructor, BankIndex, TestOption
 * dimension 0 or Load, and is saved as a BankIndex element. Both constructors exclude the command
 * from statistics.
 */
using FenbeRa;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using System.Xml;
using ReactiveUI;

namespace LSS.Commands.Controls
{
    public sealed class SelectBank : IEditCommand
    {
        /// <summary>
        /// -1 means no bank for the target and, for the original value, that nothing has been
        /// remembered.
        /// </summary>
        int mBankIndex = -1;
        int mOrigValue = -1;

        public SelectBank()
        {
            this.IncludeInStatistics = false;
        }

        public SelectBank(int bankIndex)
        {
            this.IncludeInStatistics = false;

            this.mBankIndex = bankIndex;
        }

        public override string TypeName => "SelectBank";

        public override string DisplayName => "Select Bank";

        public override ActionKind ActionType => ActionKind.Select;

        public int BankIndex
        {
            get => mBankIndex;

            set
            {
                if (mBankIndex == value)
                    return;

                mBankIndex = value;

                this.RaisePropertyChanged(nameof(BankIndex));
                // BankIndexPlusOne is derived from the same field, so its notification is raised
                // too.
                this.RaisePropertyChanged(nameof(BankIndexPlusOne));
            }
        }

        /// <summary>
        /// One-based form of the index: index 0 gives 1, and -1 (no bank) gives 0.
        /// </summary>
        public int BankIndexPlusOne => mBankIndex + 1;

        public override void Clear()
        {
            base.Clear();
            this.mBankIndex = -1;
            this.mOrigValue = -1;
        }

        public override void Copy(IEditCommand action)
        {
            base.Copy(action);

            var realAction = action as SelectBank;


            this.mBankIndex = realAction.mBankIndex;
            // The remembered original value is copied too, so a clone undoes to the same
            // selection.
            this.mOrigValue = realAction.mOrigValue;
        }

        public override IEditCommand Clone()
        {
            var retVal = new SelectBank();
            retVal.Copy(this);
            return retVal;
        }

        /// <summary>
        /// Dimension 0 reports the bank index; any other dimension reports -1.
        /// </summary>
        public override int FindIndex(int dimension)
        {
            switch (dimension)
            {
                case (0):
                    return mBankIndex;
            }

            return -1;
        }

        public override bool TestOption(int dimension, int value)
        {
            switch (dimension)
            {
                case (0):
                    // Set through the property so that both change notifications fire.
                    BankIndex = value;

                    return true;
            }

            return false;
        }

        /// <summary>
        /// Selects the command's bank; -1, which the bank removals pass before they remove it, selects none.
        /// </summary>
        public override void Execute(ActionContext context)
        {
            context.SelBankIndex = mBankIndex;
        }

        public override void InvExecute(ActionContext context)
        {
            // When RememberOrigValue was never called, this restores -1.
            context.SelBankIndex = mOrigValue;
        }

        public override void RememberOrigValue(ActionContext context)
        {
            mOrigValue = context.SelBankIndex;
        }

        public override bool CanMerge(IEditCommand comm)
        {
            return comm is SelectBank;
        }

        public override bool IsCreateAction(ActionContext context)
        {
            // Example: with bank 2 already selected, a command for bank 2 gives false.
            return context.SelBankIndex != mBankIndex;
        }

        public override void Save(XmlSaveFile saveFile, XmlElement thisElement)
        {
            XmlUtils.AppendElement(saveFile.XmlDoc, thisElement, "BankIndex", mBankIndex.ToString());
        }

        public override bool Load(XmlLoadFile loadFile, XmlNode thisNode)
        {
            int numFound = 0;

            foreach (XmlNode childNode in thisNode.ChildNodes)
            {
                if (XmlUtils.TryToLoadInt(childNode, "BankIndex", 0, int.MaxValue, ref mBankIndex))
                    numFound++;
            }

            // Succeeds only when exactly one BankIndex child was loaded; none or several give
            // false.
            return numFound == 1;
        }
    }
}
