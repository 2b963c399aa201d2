namespace DiagnosticEvent
{
    // We define a delegate.
    public delegate void TestIsActiveEventHandler(object source, TestIsActiveEventArgs e);
}
