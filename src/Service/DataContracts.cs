using System;
using System.Runtime.Serialization;
using Telmelia.Lk.Api.Core;

namespace Telmelia.Lk.Api.Service.DC
{
    #region Infos

    /// <summary>
    /// A project center that a login scope lists.
    /// </summary>
    [DataContract]
    public class ProjectCenterInfo : ICoreInfo
    {
        [DataMember] public Guid LkProjectCenterGuid { get; set; }
        [DataMember] public string Name { get; set; }
        public CoreObjectBase Parent { get; set; }
    }

    /// <summary>
    /// The directory that holds a project center's projects.
    /// </summary>
    [DataContract]
    public class ProjectDirectoryInfo
    {
        [DataMember] public string Path { get; set; }
    }

    /// <summary>
    /// A project that a project center lists.
    /// </summary>
    [DataContract]
    public class ProjectInfo : ICoreInfo
    {
        [DataMember] public Guid LkProjectGuid { get; set; }
        [DataMember] public string Name { get; set; }
        public CoreObjectBase Parent { get; set; }
    }

    /// <summary>
    /// An elevation that a project lists; each edit gives it a new version guid.
    /// </summary>
    [DataContract]
    public class ElevationInfo : ICoreInfoReportable
    {
        [DataMember] public Guid LkElevationGuid { get; set; }
        [DataMember] public Guid LkVersionGuid { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public bool Deleted { get; set; }
        public CoreObjectBase Parent { get; set; }
    }

    /// <summary>
    /// An instance that an elevation lists.
    /// </summary>
    [DataContract]
    public class ElevationInstanceInfo : ICoreInfo
    {
        [DataMember] public Guid LkElevationInstanceGuid { get; set; }
        public CoreObjectBase Parent { get; set; }
    }

    /// <summary>
    /// A program that the service can run on a project.
    /// </summary>
    [DataContract]
    public class ProjectRunnableInfo
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public string Name { get; set; }
    }

    #endregion

    #region Enums

    /// <summary>
    /// How an operation or its dialog ended.
    /// </summary>
    public enum OperationStatus
    {
        Ok,
        Cancel
    }

    public enum ProjectCenterImportType
    {
        Acg,
        Lk
    }

    #endregion
}
