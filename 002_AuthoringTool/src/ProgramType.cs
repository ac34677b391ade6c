using System;

namespace AuthoringTool
{
    /// <summary>
    /// The kind of a program: the low four bits hold the layer kind, the next four the display
    /// kind (see ProgramTypeHelper). Saved as its number in Programs.xml.
    /// </summary>
    [Flags]
    public enum ProgramType
    {
        SingleLayer = 0x00,
        MultiLayer = 0x01,
        LayerMask = 0x0F,

        SingleDisplay = 0x00,
        MultiDisplay = 0x10,
        DisplayMask = 0xF0,
    }
}
