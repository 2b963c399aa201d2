namespace DiagnosticEvent
{
    // We define a delegate.
    public delegate void TestProgressEventHandler(object source, TestProgressEventArgs e);
}
