namespace DiagnosticEvent
{
    // We define a delegate.
    public delegate void TestCancelledEventHandler(object source, TestCancelledEventArgs e);
}
