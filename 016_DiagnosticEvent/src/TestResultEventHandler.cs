namespace DiagnosticEvent
{
    // We define a delegate.
    public delegate void TestResultEventHandler(object source, TestResultEventArgs e);
}
