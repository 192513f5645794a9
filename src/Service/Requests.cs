/*
 * Declares the message contracts of the requests. Every request but LoginRequestBase derives from
 * BaseMethodRequest, so it carries the CoreObjectId of the object the call acts on and a Verbose
 * flag, with its own fields added as further headers. Only ImportProjectRequest has a body member.
 * WCF allows no other body member beside a Stream, so its import type travels as a header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using Telmelia.Lk.Api.Service.DC;

namespace Telmelia.Lk.Api.Service.MC.Requests
{
    #region Login

    /// <summary>
    /// Opens a login scope; the service's dialogs are owned by the window UiHandle.
    /// </summary>
    [MessageContract]
    public class LoginRequestBase
    {
        /// <summary>
        /// Verbose repeats BaseMethodRequest's flag, as this class does not derive from it.
        /// </summary>
        [MessageHeader] public bool Verbose { get; set; }
        [MessageHeader] public string ProgramMode { get; set; }
        [MessageHeader] public string InstallationPath { get; set; }
        /// <summary>
        /// The window handle as a 64-bit number; the example passes its form's Handle.ToInt64().
        /// </summary>
        [MessageHeader] public long UiHandle { get; set; }
    }

    /// <summary>
    /// A call on the object that the service opened under CoreObjectId.
    /// </summary>
    [MessageContract]
    public class BaseMethodRequest
    {
        [MessageHeader] public Guid CoreObjectId { get; set; }
        [MessageHeader] public bool Verbose { get; set; }
    }

    [MessageContract]
    public class RunLoginProgramRequest : BaseMethodRequest
    {
        [MessageHeader] public int ProgramType { get; set; }
    }

    [MessageContract]
    public class OpenProjectCenterRequest : BaseMethodRequest
    {
        [MessageHeader] public Guid LkGuid { get; set; }
        /// <summary>
        /// LoginScope.CreateNewChildWithPath fills this with the path it is given.
        /// </summary>
        [MessageHeader] public string Path { get; set; }
    }

    #endregion

    #region Project Center

    [MessageContract]
    public class ProjectCenterCoreObjectRequest : BaseMethodRequest
    {
        [MessageHeader] public string Name { get; set; }
        [MessageHeader] public Guid LkProjectGuid { get; set; }
    }

    [MessageContract]
    public class NewProjectRequest : BaseMethodRequest
    {
    }

    /// <summary>
    /// Imports a project; its content is the message body.
    /// </summary>
    [MessageContract]
    public class ImportProjectRequest : BaseMethodRequest
    {
        [MessageHeader] public ProjectCenterImportType Type { get; set; }
        [MessageBodyMember] public Stream Content { get; set; }
    }

    #endregion

    #region Project

    [MessageContract]
    public class OpenElevationRequest : BaseMethodRequest
    {
        [MessageHeader] public Guid LkGuid { get; set; }
    }

    [MessageContract]
    public class ReportRequest : BaseMethodRequest
    {
        [MessageHeader] public List<Guid> ReportItemsLkGuid { get; set; }
        [MessageHeader] public int ReportType { get; set; }
        [MessageHeader] public Dictionary<string, string> Parameters { get; set; }
    }

    [MessageContract]
    public class RunProgramRequest : BaseMethodRequest
    {
        [MessageHeader] public int ProgramType { get; set; }
        [MessageHeader] public Dictionary<string, object> OptionalParameters { get; set; }
    }

    [MessageContract]
    public class RestoreRequest : BaseMethodRequest
    {
        /// <summary>
        /// This header is spelled LKGuid, unlike the LkGuid of the other requests, so callers must
        /// set it under this name.
        /// </summary>
        [MessageHeader] public Guid LKGuid { get; set; }
    }

    [MessageContract]
    public class NewElevationRequest : BaseMethodRequest
    {
        [MessageHeader] public int ElementTypeId { get; set; }
        [MessageHeader] public string ElevationName { get; set; }
    }

    [MessageContract]
    public class CopyElevationRequest : BaseMethodRequest
    {
        /// <summary>
        /// The source is named by project guid and elevation guid, so it can lie in a project other
        /// than the one under CoreObjectId.
        /// </summary>
        [MessageHeader] public Guid SourceProjectGuid { get; set; }
        [MessageHeader] public Guid SourceElevationGuid { get; set; }
        [MessageHeader] public string ElevationName { get; set; }
    }

    [MessageContract]
    public class ExportCncFilesRequest : BaseMethodRequest
    {
        [MessageHeader] public List<Guid> ElevationGuids { get; set; }
    }

    #endregion

    #region Elevation

    [MessageContract]
    public class EditElevationRequest : BaseMethodRequest
    {
        [MessageHeader] public Guid ElevationGuid { get; set; }
        /// <summary>
        /// Sent together with ElevationGuid, so the request names one version of the elevation, in
        /// the same way as ElevationInfo's LkVersionGuid.
        /// </summary>
        [MessageHeader] public Guid ElevationVersionGuid { get; set; }
        [MessageHeader] public int EditModeId { get; set; }
    }

    /// <summary>
    /// Has no fields of its own, so the elevation is named only by the CoreObjectId of the base
    /// request.
    /// </summary>
    [MessageContract]
    public class CreateElevationInstanceRequest : BaseMethodRequest
    {
    }

    [MessageContract]
    public class DeleteElevationInstanceRequest : BaseMethodRequest
    {
        [MessageHeader] public Guid ElevationInstanceGuid { get; set; }
    }

    #endregion
}
