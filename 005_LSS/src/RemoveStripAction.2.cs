/*
 * Describes removing one LED strip from a layer of a visual scene. The layer number comes from the
 * constructor. CreateDoAction then resolves the strip index and its containing base from a
 * position within that layer. Copy, Clone and Clear handle only the layer number, strip number and
 * base, never the collections.
 */
using System;
using System.Collections.Generic;
using LSS.Data.Scenes.StripScene; 
using Avalonia.Controls;


    public sealed class RemoveStripAction : IEditCommand
    {  
        //Base that contains strip
        private LedStrip stripsBase;
        private int stripNumber = -1;
        private int layerNumber = -1;

        private Dictionary<StripEntryKey, OutputStrip> animations = new Dictionary<StripEntryKey, OutputStrip>();
        private List<DmxOutput> positionsInTrack= new List<DmxOutput>(); 
        Dictionary<StripPosition, StripAnimation> startingProperties = new Dictionary<StripPosition, StripAnimation>();  

        public RemoveStripAction(){}

        public RemoveStripAction(int layerNumber)
        {
            this.layerNumber = layerNumber;             
        }

        public override string TypeName
        {
            get { return "RemoveStrip"; }
        }

        public override ActionKind ActionType => ActionKind.Edit;

        public override void Clear()
        {
            layerNumber = -1;
            stripNumber = -1;
            stripsBase = null;
        }

        public override void Copy( IEditCommand a)
        {
             Clear();
             // The copy shares the same base reference, and a clone starts with its own empty
             // dictionaries and list.
             RemoveStripAction s = (RemoveStripAction) a;
             layerNumber = s.layerNumber;
             stripNumber = s.stripNumber;
             stripsBase = s.stripsBase;
        }

        public override void CreateDoAction(AVisualScene visualScene, object atPosition)
        {
            // Both lookups use layerNumber, so it has to be set by the constructor beforehand;
            // with the default constructor they receive -1.
            stripNumber = visualScene.GetStripIndex(layerNumber, atPosition);
             //Get base that contains strip
             stripsBase = visualScene.GetBaseWithStrip(layerNumber, atPosition);
        }         
        
        public override IEditCommand Clone()
        {
            RemoveStripAction s = new RemoveStripAction();
            s.Copy(this);
            return s;
        }

        private struct StripEntryKey
        {
            public int Index;
            public StripAddress Data;

            /// <summary>
            /// The explicit parameterless constructor gives Index -1, but default(StripEntryKey)
            /// and new array elements skip it and leave Index at 0.
            /// </summary>
            public StripEntryKey()
            {
                Index = -1;
                Data = StripAddress.Create();
            }
        }
    }
