namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages
{
    /// <summary>
    /// Node ids on the MSS network that a request names as the one to answer. The thrusters
    /// answer under their own node ids (5 to 10 and 20); VRCS, the topside control station this
    /// program stands in for, is node 0 (the program's own numbering: no file shows it), so a
    /// request naming it gets no thruster answer.
    /// </summary>
    internal enum MSSNode : byte
    {
        VRCS = 0
    }
}
