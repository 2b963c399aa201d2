/*
 * Types for the disk-clean view: an index for its four columns and four event-handler delegates,
 * for scan progress, item deletion, confirmation and junk-file size, each taking a sender and its
 * own event-args type.
 */
using Alririo.CareCenter.ACCTuneUpPlg.Properties;
using LogDebug;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Alririo.CareCenter.ACCTuneUpPlg
{
    public enum CleanDiskColumnIndex { Name = 0, Size, Path, LastAccess }

    public delegate void ScanProgressEventHandler(object sender, ScanProgressEventArgs e);
    public delegate void DeleteItemEventHandler(object sender, DeleteItemEventArgs e);
    public delegate void ConfirmEventHandler(object sender, ConfirmEventArgs e);
    public delegate void JunkFileSizeEventHandler(object sender, JunkFileSizeEventArgs e);
}
