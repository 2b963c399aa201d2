using System.Collections.Generic;
using LogDebug;
using ADCommonType;
using Microsoft.Win32;

namespace HardDisk
{
    //interface to get the state of WearLevelTesting
    public interface WearLevelSupport
    {
        bool CheckSupport(DiskDriveDetail _detail);
    }

    //interface to call the start of WearLevel Test
    public interface WearLevelTest
    {
        void Test(DiskDriveDetail _detail, uint _WearLevelThresh);
    }

    //interface to get the default, and support customized WearLevel threshold
    public interface GetDefaultThreshold 
    {
        uint GetDefaultThreshold();
    }

    //interface to get the status of customization of WearLevel threshold
    public interface EnableCustimizedThreshold
    {
        bool isEnableCustimizedThreshold();
    }

    //interface to implement all functions
    public interface WearLevelTestItem
    {
        bool CheckSupportWearLevel(DiskDriveDetail _detail);
        void DoWearLevelTest(DiskDriveDetail _detail, uint _WearLevelThresh);
        uint GetDefaultThreshold();
        bool isEnableCustimizedThreshold();
    }

    //chain of responsibility design pattern for command chain
    public interface DiskDetailRetriever
    {
        DiskDetailRetriever next { get; set; }
        void Retrieve(List<DiskDriveDetail> DiskDetailList);
    }
}
