// The complete-frame buffer is called by this name in the UDP device classes.
global using DALDARELCompleteFrame = FenbeRa.LEDNET3.LEC3FrameStructs.LSSCompleteFrame;
