namespace DiagnosticEvent
{
    /// <summary>
    /// 状態変化イベントのハンドラ
    /// </summary>
    public delegate void StateChangedHandler(object source, StateChangedArgs e);
}
