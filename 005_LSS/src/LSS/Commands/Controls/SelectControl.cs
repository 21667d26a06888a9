/*
 * An edit action that records which control type becomes active; Execute stores that type in the
 * view model's ActiveControlType. The type is carried through Copy and Clone and appears in the
 * generated description.
 */
using System;
using LSS.Data;
using LSS.GUI.OutputPreview;
using FenbeRa.Xml;

namespace LSS.Commands.Controls
{
    [ByteMarker(1)]
    [ByteTag(0)]
    public sealed class SelectControl : EditAction
    {
        /// <summary>
        /// Stays object until a constructor, Clear or Copy sets it.
        /// </summary>
        Type _context = typeof( object );
        public SelectControl() { }
        public SelectControl(Type context)
        {
            _context = context;
        }

        public sealed override string TypeName => "SelectControl";
        public override ActionKind ActionType => ActionKind.Select;

        public override string GenerateDescription(MainViewModel seqTime)
        {
            return $"Select {_context}";
        }

        public override void Clear()
        {
            _context = typeof( MidiDeviceSet );
        }

        public override void Copy( EditAction src )
        {
            // Clear first resets the type to MidiDeviceSet. The cast below then throws
            // InvalidCastException when src is not a SelectControl.
            Clear();
            var other = ( SelectControl )src;
            _context = other._context;
        }

        public sealed override EditAction Clone()
        {
            var ret = new SelectControl();
            ret.Copy( this );
            return ret;
        }

        public override void Execute(MainViewModel time)
        {
            var ctrl = time.WEControls.FindControl( _context );
            time.ActiveControlType = _context;
        }
    }
}
