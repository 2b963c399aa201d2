namespace DiagnosticEvent
{
    // We define a delegate.
    public delegate void TestAllDoneEventHandler(object source, TestAllDoneEventArgs e);
}
