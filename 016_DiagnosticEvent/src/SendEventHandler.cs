namespace DiagnosticEvent
{
    /// <summary>
    /// 送信イベントのハンドラ
    /// </summary>
    public delegate void SendEventHandler(object sender, SendEventArgs e);
}
