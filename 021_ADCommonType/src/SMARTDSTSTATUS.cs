namespace ADCommonType
{
    /// <summary>
    /// Progress of a SMART self-test: execution status (upper nibble of SMART data byte 363,
    /// -1 when the query failed), percent done and the error code of the query.
    /// </summary>
    public struct SMARTDSTSTATUS
    {
        public int Self_Test_Execution_Status;
        public int Percent_Self_Progress;
        public int Error_Code;
    }
}
