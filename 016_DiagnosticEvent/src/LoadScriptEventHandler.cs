namespace DiagnosticEvent
{
    /// <summary>
    /// スクリプト読み込みイベントのハンドラ
    /// </summary>
    public delegate void LoadScriptEventHandler(object source, LoadScriptEventArgs e);
}
