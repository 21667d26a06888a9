    /// <summary>
    /// Describes change of some setting.
    /// </summary>
    public sealed class DescriptionOnlyAction : IEditCommand
    {
        public override string TypeName
        {
            get { return "SomethingWasChangedCmd"; }
        }

       
        private string cmd;

        public override ActionKind ActionType => ActionKind.Edit;

        /// <summary>
        /// The description is the stored text and does not depend on the context passed in.
        /// </summary>
        public override string GenerateDescription( ActionContext w)
        {
            return cmd;
        }

       

        /// <summary>
        /// Makes no change, so the command contributes only its description and its Edit kind.
        /// </summary>
        public override void Execute( ActionContext workspace)
        { 
        }
    }
