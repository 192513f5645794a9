namespace Telmelia.Lk.Api.Ui
{
  using System;
  using System.IO;
  using Telmelia.Lk.Api.Core;
  using Telmelia.Lk.Api.Service.DC;
  using Telmelia.Lk.Api.Service.MC.Requests;
  using Telmelia.Lk.Api.Service.MC.Responses;
  using Telmelia.Lk.Api.Service.SC;

  // ----------------------------------------------------------------------
  // ------------- P R O J E C T   C E N T E R   U I   C L A S S ----------
  // ----------------------------------------------------------------------

  /// <summary>
  /// ProjectCenterUi class based on <see cref="ProjectCenter"/> class
  /// with some user <see cref="Project"/> interface specific tasks.
  /// Displaying of a dialog box needs to be done at the AcDw layer.
  /// </summary>
  public class ProjectCenterUi : ProjectCenter
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="service">Provides methods that represent the API functionality offered by the Lk API.</param>
    /// <param name="coreObjectId">Identifier received from the api server after initializing methods.</param>
    /// <param name="parent">Related parent login scope.</param>
    /// <param name="coreInfo">Related informations about the project center object.</param>
    /// <param name="projectDirectoryInfo">Related informations about the ProjectDirectoryInfo.</param>
    public ProjectCenterUi(IApiService service, Guid coreObjectId, LoginScopeUi parent, ProjectCenterInfo coreInfo, ProjectDirectoryInfo projectDirectoryInfo)
      : base(service, coreObjectId, parent, coreInfo, projectDirectoryInfo)
    {
    }

    /// <summary>
    /// Gets a <see cref="ProjectUi"/> Object from a <see cref="ProjectInfo"/> Object.
    /// </summary>
    /// <param name="projectInfo">An Api <see cref="ProjectInfo"/> object</param>
    /// <returns>An <see cref="ProjectUi"/> Object</returns>
    /// <exception cref="ApiException">
    /// It is thrown when:
    /// <ul>
    /// <li>The type of the actual object (actual object is a valid project info (=true) or a newProjectInfo (=false)) is different from the project parameter.</li>
    /// <li>Type of the returned object is not equal to the type of the given info object.</li>
    /// </ul>
    /// It is thrown when the response success value is false. This can happen when<br/>
    /// - The Lk Api is not initialized<br/>
    /// - The CoreObjectId is not initialized<br/>
    /// - The CoreObjectId is not in the <see cref="ApiService.CoreObjects"/> dictionary<br/>
    /// - The CoreObjectId is not a <see cref="Api.Core.ProjectCenter"/> object<br/>
    /// - The given lkGuid of the info object is not in the info object<br/>
    /// - Saving or Loading of the Project has failed<br/>
    /// </exception>
    /// <example>
    /// (C#) This is a simple example. For more detailed code snippets, see the HowTos.
    /// <code>
    /// string lkGuidToSearchFor = ...; // e.g. the current drawing's lk guid
    /// var projectUi = loginScope.GetProjectCenterInfos().SelectProjectCenter().GetProject(lkGuidToSearchFor);
    /// var projectName = projectUi.ProjectName;
    /// </code>
    /// </example>
    ///
    public ProjectUi GetProject(ProjectInfo projectInfo)
    {
      // The cast relies on CreateNewChild below, which always builds a ProjectUi.
      return (ProjectUi)GetChildCoreObject(projectInfo);
    }

    /// <summary>
    /// Factory method to create child objects. This assumes that the given info object does not have any path info,
    /// because it belongs to the ProjectCenter.
    /// </summary>
    /// <param name="coreInfo">Related informations about the core object.</param>
    /// <returns>The new child</returns>
    protected internal override CoreObjectBase CreateNewChild(ICoreInfo coreInfo)
    {
      // A direct cast throws InvalidCastException for any ICoreInfo that is not a ProjectInfo.
      var projectInfo = (ProjectInfo)coreInfo;

      // The server must open the project first; its NewCoreObjectId becomes the identifier of the
      // child object.
      var response = _apiService.GetProject(new ProjectCenterCoreObjectRequest { CoreObjectId = CoreObjectId, Name = projectInfo.Name, LkProjectGuid = projectInfo.LkProjectGuid });
      if (!response.Success)
      {
        throw new Exception(string.Format("Creating project failed: {0}", response.ErrorMessage));
      }

      return new ProjectUi(_apiService, response.NewCoreObjectId, this, projectInfo);
    }

    /// <summary>
    /// Creates a new Lk Project.
    /// </summary>
    /// <returns>Created <see cref="ProjectInfo"/> object.</returns>
    /// <exception cref="Exception">It is thrown when the response success value is false.</exception>
    public ProjectInfo CreateLkProject()
    {
      var response = new AsyncServiceCall().WrapAsync(() => _apiService.CreateProject(new NewProjectRequest { CoreObjectId = CoreObjectId, Verbose = true }));
      if (!response.Success)
      {
        throw new Exception(string.Format("Creating project failed: {0}", response.ErrorMessage));
      }

      // A non-Ok status on a successful call returns null without refreshing the infos.
      if (response.OperationStatus != OperationStatus.Ok)
      {
        return null;
      }

      // Infos must be refreshed before the lookup, otherwise the newly created guid would not be
      // present.
      RefreshInfos();

      return GetProjectFromLkGuid(response.LkGuid);
    }

    /// <summary>
    /// Imports a project with the specified content.
    /// </summary>
    /// <param name="importType">Type of the import i.e. Acg/Lk.</param>
    /// <param name="content">Content of the import. It can be serialized Telmelia Acg Archive, Telmelia Lk Archive, Telmelia Lk Project or Ilex vba script.</param>
    /// <returns>Imported <see cref="ProjectInfo"/> object.</returns>
    /// <exception cref="ApiException">It is thrown when the response success value is false.</exception>
    public ProjectInfo Import(ProjectCenterImportType importType, Stream content)
    {
      // No OperationStatus check is made here, so any successful response goes on to the lookup by
      // LkGuid.
      var response = new AsyncServiceCall().WrapAsync(() => _apiService.ImportProject(new ImportProjectRequest
      {
        CoreObjectId = CoreObjectId,
        Type = importType,
        Content = content,
      }));

      if (!response.Success)
      {
        throw new ApiException(string.Format("Importing project failed: {0}", response.ErrorMessage));
      }

      // The refresh comes before the lookup so that the imported project is already in the list
      // when it is searched for.
      RefreshInfos();

      return GetProjectFromLkGuid(response.LkGuid);
    }

    /// <summary>
    /// Open SelectProject Dialog and return the selected <see cref="ProjectInfo"/> object.
    /// </summary>
    /// <returns>Selected <see cref="ProjectInfo"/> object.</returns>
    /// <exception cref="Exception">It is thrown when the response success value is false.</exception>
    public ProjectInfo SelectLkProject()
    {
      // The guid of the chosen project comes back in LkGuid.
      var response = new AsyncServiceCall().WrapAsync(() => _apiService.SelectProject(new BaseMethodRequest { CoreObjectId = CoreObjectId, Verbose = true }));
      if (!response.Success)
      {
        throw new Exception(string.Format("Selecting project failed: {0}", response.ErrorMessage));
      }

      // A non-Ok status, for example when the dialog is cancelled, returns null without
      // refreshing.
      if (response.OperationStatus != OperationStatus.Ok)
      {
        return null;
      }

      // The refresh loads the selected project's info so that GetProjectFromLkGuid can find it.
      RefreshInfos();

      return GetProjectFromLkGuid(response.LkGuid);
    }
  }
}
