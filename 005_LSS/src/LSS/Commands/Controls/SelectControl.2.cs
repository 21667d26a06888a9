/*
 * Makes a control type the active one in ActionContext. The type comes from the constructor,
 * defaulting to typeof(object), and Copy and Clone carry it. The description embeds the type
 * through interpolation, so it reads "Select " followed by the type's full name.
 */
using System;
using LSS.GUI.NewDesign.Shell;

namespace LSS.Commands.Controls
{
    public sealed class SelectControl : IEditCommand
    {
        Type mControlType = typeof(object);
    
        public SelectControl()
        {
        
        }

        public SelectControl(Type type)
        {
            mControlType = type;
        }
        
        public override string TypeName => "SelectControl";

        public override ActionKind ActionType => ActionKind.Select;

        public override string GenerateDescription(ActionContext context)
        {
            return $"Select {mControlType}";
        }
        
        public override void Clear()
        {
            // Clear resets to MidiControlSet rather than to the typeof(object) default of the
            // field initializer.
            mControlType = typeof(MidiControlSet);
        }

        public override void Copy(IEditCommand actionParam)
        {
            Clear();
            
            // The cast throws InvalidCastException when the source is not a SelectControl.
            var realAction = (SelectControl)actionParam;
            
            this.mControlType = realAction.mControlType;
        }
        
        public override IEditCommand Clone()
        {
            var retVal = new SelectControl();
            retVal.Copy(this);
            return retVal;
        }

        public override void Execute(ActionContext context)
        {
            var control = context.WEControls.FindControl(this.mControlType);
            
            context.ActiveControlType = this.mControlType;
        }
    }
}
