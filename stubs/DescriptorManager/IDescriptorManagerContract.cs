// Stand-in for the DescriptorManager service (the service behind the DescriptorManager proxy of
// src/ActiveDirectoryLogin/DescriptorManager/Reference.cs), which the program tells when the
// points reports of a system changed. This is the service side of its contract:
// same name, namespace and action as the proxy's, for the one operation the program calls. start.sh
// builds stubs/DescriptorManager/*.cs into a small host program and runs it on 127.0.0.1;
// Web.config names its address. (These files are compiled into the web assembly too, where nothing uses
// them.)

using System.ServiceModel;

namespace Stubs.DescriptorManager
{
    /// <summary>
    /// The DescriptorManager contract as the proxy's DescriptorManager.IDescriptorManager sends it.
    /// </summary>
    [ServiceContract(Name = "IDescriptorManager", Namespace = "http://tempuri.org/")]
    public interface IDescriptorManagerContract
    {
        /// <summary>
        /// The points reports of the system changed.
        /// </summary>
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/IDescriptorManager/PointsReportChanged")]
        void PointsReportChanged(int systemId);
    }
}
