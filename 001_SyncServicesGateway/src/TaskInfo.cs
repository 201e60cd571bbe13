/*
 * Pairs a source file path with a target file path; both public fields are set by the constructor
 * and remain publicly writable.
 */
using System;
using System.Windows.Forms;


using Common.NET;
using SyncServicesGateway.Sidexis4;
using RestSharp;
using RestSharp.Authenticators;
using SyncServicesGateway.Data;

namespace SyncServicesGateway
{
    public class TaskInfo
    {
        public String SourceFile;
        public String TargetFile;

        public TaskInfo(string source, string target)
        {
            this.SourceFile = source;
            this.TargetFile = target;
        }
    }
}
