/*
 * Reporting phases, where each testing phase is followed by its completion phase and soak testing
 * is split into short, normal and extended.
 */
namespace ADCommonType
{
    public enum ReportType
    {
        None = 0,
        Initial = 1,
        QuickScanning = 2,
        QuickScanComplete = 3,
        IndividualTesting = 4,
        IndividualTestComplete = 5,
        ShortSoakTesting = 6,
        ShortSoakTestComplete = 7,
        /// <summary>
        /// Values 0–7 match StateType, but they diverge from here: 8 is QA_TESTING in StateType.
        /// </summary>
        NormalSoakTesting = 8,
        NormalSoakTestComplete = 9,
        ExtendedSoakTesting = 10,
        ExtendedSoakTestComplete = 11,
        QATesting = 12,
        QAMode = 13,
        IndividualDiagnosing = 14,
        IndividualDiagnoseComplete = 15
    }
}
