namespace Telmelia.Lk.Api.Ui
{
  using System;
  using System.Threading.Tasks;
  using Telmelia.Lk.Api.Core;
  using Telmelia.Lk.Api.Service.DC;
  using Telmelia.Lk.Api.Service.MC.Requests;
  using Telmelia.Lk.Api.Service.MC.Responses;
  using Telmelia.Lk.Api.Service.SC;

  // ----------------------------------------------------------------------
  // ---------------- E L E V A T I O N   U I   C L A S S ------------------
  // ----------------------------------------------------------------------

  /// <summary>
  /// ElevationUi class based on <see cref="Elevation"/> class
  /// with some user interface specific tasks.
  /// Displaying of a dialog box needs to be done at the AcDw layer.
  /// </summary>
  public class ElevationUi : Elevation
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="apiService">Provides methods that represent the API functionality offered by the Lk API.</param>
    /// <param name="coreObjectId">Identifier received from the api server after initializing methods.</param>
    /// <param name="parent">Related parent project.</param>
    /// <param name="coreInfo">Related informations about the elevation object.</param>
    public ElevationUi(IApiService apiService,
                       Guid coreObjectId,
                       ProjectUi parent,
                       ElevationInfo coreInfo)
      : base(apiService, coreObjectId, parent, coreInfo)
    {
    }

    /// <summary>
    /// Open the Edit Dialog of the selected Elevation.
    /// </summary>
    /// <param name="elevationEditMode"><see cref="ElevationEditMode"/> object. It contains edit mode id of the elevation.</param>
    /// <returns>Edited elevation info.</returns>
    /// <exception cref="Exception">
    /// It is thrown when the response success value is false or
    /// the edited elevation is not included in the info list.
    /// </exception>
    public ElevationInfo Edit(ElevationEditMode elevationEditMode)
    {
      // The call is wrapped in AsyncServiceCall and this method waits for its result, so Edit does
      // not return until the edit dialog has been closed.
      var response = new AsyncServiceCall().WrapAsync(() =>
        _apiService.EditElevation(new EditElevationRequest
        {
          CoreObjectId = CoreObjectId,
          ElevationGuid = CoreInfo.LkElevationGuid,
          ElevationVersionGuid = CoreInfo.LkVersionGuid,
          EditModeId = elevationEditMode.EditModeId,
          Verbose = true,
        }));

      // The synchronous and asynchronous paths share the same response handling, so any change to
      // the success, status or lookup rules only needs to be made once.
      return HandleEditElevationResponse(response);
    }

    /// <summary>
    /// Open the Edit Dialog of the selected Elevation asynchronously.
    /// </summary>
    /// <param name="elevationEditMode"><see cref="ElevationEditMode"/> object. It contains edit mode id of the elevation.</param>
    /// <returns>Task that represents the asynchronous operation. Contains edited elevation info.</returns>
    /// <exception cref="Exception">
    /// It is thrown when the response success value is false or
    /// the edited elevation is not included in the info list.
    /// </exception>
    public async Task<ElevationInfo> EditAsync(ElevationEditMode elevationEditMode)
    {
      // ConfigureAwait(false) means the rest of this method does not resume on the captured
      // context, so it may not run on the UI thread.
      var response = await _apiService.EditElevationNonBlockingAsync(new EditElevationRequest
      {
        CoreObjectId = CoreObjectId,
        ElevationGuid = CoreInfo.LkElevationGuid,
        ElevationVersionGuid = CoreInfo.LkVersionGuid,
        EditModeId = elevationEditMode.EditModeId,
        Verbose = true,
      }).ConfigureAwait(false);

      return HandleEditElevationResponse(response);
    }

    /// <summary>
    /// Creates a new Elevation Instance.
    /// </summary>
    /// <returns>Created <see cref="ElevationInstanceInfo"/> object.</returns>
    /// <exception cref="ApiException">It is thrown when the response success value is false.</exception>
    public override ElevationInstanceInfo CreateElevationInstance()
    {
      // Only CoreObjectId is sent, and the new instance is identified afterwards only by the
      // LkGuid in the response.
      var response = _apiService.CreateElevationInstance(new CreateElevationInstanceRequest { CoreObjectId = CoreObjectId });
      if (!response.Success)
      {
        throw new ApiException(string.Format("Creating elevation instance failed: {0}", response.ErrorMessage));
      }

      // To create instance info
      RefreshInfos();

      // The instance is matched by LkElevationInstanceGuid against the refreshed Infos, so
      // RefreshInfos must run before this loop or the new instance will not be found.
      foreach (var info in Infos)
      {
        if (info.LkElevationInstanceGuid == response.LkGuid)
        {
          return info;
        }
      }

      // The call succeeded but no refreshed info carries the returned guid, so the local list is
      // out of step with the server.
      throw new ApiException("Created elevation instance is not included in the info list.");
    }

    /// <summary>
    /// Deletes a Elevation instance.
    /// </summary>
    /// <exception cref="Exception">It is thrown when the response success value is false.</exception>
    public override void DeleteElevationInstance(ElevationInstanceInfo elevationInstanceInfo)
    {
      // The instance to delete is identified only by its LkElevationInstanceGuid, and other fields
      // of the passed info are not used.
      var response = _apiService.DeleteElevationInstance(new DeleteElevationInstanceRequest
      {
        CoreObjectId = CoreObjectId,
        ElevationInstanceGuid = elevationInstanceInfo.LkElevationInstanceGuid,
      });

      // Unlike CreateElevationInstance, this throws a plain Exception rather than ApiException, so
      // callers catching only ApiException will not catch these failures.
      if (!response.Success)
      {
        throw new Exception(string.Format("Deleting elevation instance failed: {0}", response.ErrorMessage));
      }

      // To delete instance info
      RefreshInfos();

      // After the refresh, the deleted guid must be gone from Infos, and any remaining match
      // counts as a failure even though the service call succeeded.
      foreach (var info in Infos)
      {
        if (info.LkElevationInstanceGuid == elevationInstanceInfo.LkElevationInstanceGuid)
        {
          throw new Exception("Deleted elevation instance is still included in the info list.");
        }
      }
    }

    /// <summary>
    /// Handles the response of an Edit operation.
    /// </summary>
    /// <param name="response"><see cref="EditElevationResponse"/> object. In the fields of this object, there is information about the edit operation.</param>
    /// <returns>Edited <see cref="ElevationInfo"/> object, or null when the operation status is not <see cref="OperationStatus.Ok"/>.</returns>
    /// <exception cref="Exception">
    /// It is thrown when the response success value is false or
    /// the edited elevation is not included in the info list.
    /// </exception>
    private ElevationInfo HandleEditElevationResponse(EditElevationResponse response)
    {
      // Success false means the call itself failed and this throws, while a non-Ok OperationStatus
      // on a successful call returns null without refreshing.
      if (!response.Success)
      {
        throw new Exception(string.Format("Editing elevation failed: {0}", response.ErrorMessage));
      }

      // A successful call that did not end with OperationStatus.Ok returns null, so callers must
      // handle a null result as well as exceptions.
      if (response.OperationStatus != OperationStatus.Ok)
      {
        return null;
      }

      // Both this object's infos and the parent's infos are refreshed, because the returned info
      // is read from the parent's collection.
      RefreshInfos();
      ((CoreObject<ElevationInfo>)Parent).RefreshInfos();

      // The new instance can be retrieved only from it's project's collection
      foreach (var elevationInfo in ((CoreObject<ElevationInfo>)Parent).Infos)
      {
        // Matching is by LkElevationGuid only, so the result may carry a different version guid
        // than the one sent with the request.
        if (elevationInfo.LkElevationGuid == CoreInfo.LkElevationGuid)
        {
          return elevationInfo;
        }
      }

      // The edit succeeded but the elevation guid is missing from the refreshed parent list, so
      // this throws instead of returning stale data.
      throw new Exception(string.Format("Elevation is not included in the info list. LkGuid: {0}", CoreInfo.LkElevationGuid));
    }
  }
}
