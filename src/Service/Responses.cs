using System;
using System.Collections.Generic;
using System.ServiceModel;
using Telmelia.Lk.Api.Service.DC;

namespace Telmelia.Lk.Api.Service.MC.Responses
{
    /// <summary>
    /// Success is false when the service refused the call; ErrorMessage then says why.
    /// </summary>
    [MessageContract]
    public class BaseResponse
    {
        [MessageHeader] public bool Success { get; set; }
        [MessageHeader] public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// The id under which the service opened a new object.
    /// </summary>
    [MessageContract]
    public class CoreObjectResponse : BaseResponse
    {
        [MessageHeader] public Guid NewCoreObjectId { get; set; }
    }

    [MessageContract]
    public class ProjectCenterResponse : CoreObjectResponse
    {
        [MessageHeader] public ProjectDirectoryInfo ProjectDirectoryInfo { get; set; }
    }

    /// <summary>
    /// How an operation ended, and the guid of what it made or chose.
    /// </summary>
    [MessageContract]
    public class OperationResponse : BaseResponse
    {
        [MessageHeader] public OperationStatus OperationStatus { get; set; }
        [MessageHeader] public Guid LkGuid { get; set; }
    }

    [MessageContract]
    public class EditElevationResponse : OperationResponse
    {
    }

    /// <summary>
    /// The child infos that the service lists for an object.
    /// </summary>
    [MessageContract]
    public class InfosResponse<T> : BaseResponse
    {
        [MessageHeader] public List<T> Infos { get; set; }
    }
}
