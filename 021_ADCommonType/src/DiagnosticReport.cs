/*
 * Bundles the selected test items, device list, report type and date string of one diagnostic
 * report. The constructor stores the given list references as they are.
 */
using System.Collections.Generic;

namespace ADCommonType
{
    public class DiagnosticReport
    {
        public List<SelectTestItem> m_DiagnosticReport;
        public List<DeviceTypeInfo> m_DeviceList;
        public ReportType m_ReportType;
        public string m_Date = string.Empty;

        public DiagnosticReport(List<DeviceTypeInfo> InfoList, List<SelectTestItem> ReportList, string date, ReportType type)
        {
            m_DiagnosticReport = ReportList;
            m_DeviceList = InfoList;
            m_ReportType = type;
            m_Date = date;
        }
    }
}
