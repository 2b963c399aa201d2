namespace DiagnosticEvent
{
    /// <summary>
    /// 状態イベントのハンドラ
    /// </summary>
    public delegate void StateUpdatedHandler(object source, StateUpdatedArgs e);
}
