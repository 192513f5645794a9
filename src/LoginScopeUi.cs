namespace Telmelia.Lk.Api.Ui
{
  using System;
  using Telmelia.Lk.Api.Core;
  using Telmelia.Lk.Api.Service.DC;
  using Telmelia.Lk.Api.Service.MC.Requests;
  using Telmelia.Lk.Api.Service.SC;

  // ----------------------------------------------------------------------
  // -------------- L O G I N   S C O P E   U I   C L A S S ----------------
  // ----------------------------------------------------------------------

  /// <summary>
  /// LoginScopeUi class based on <see cref="LoginScope"/> class
  /// with some user interface specific tasks.
  /// Displaying of a dialog box needs to be done at the AcDw layer.
  /// </summary>
  public class LoginScopeUi : LoginScope
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="service">Provides methods that represent the API functionality offered by the Lk API.</param>
    /// <param name="coreObjectId">Identifier received from the api server after initializing methods.</param>
    public LoginScopeUi(IApiService service, Guid coreObjectId)
      : base(service, coreObjectId)
    {
    }

    /// <summary>
    /// Runs the login program.
    /// </summary>
    /// <param name="programType">Type of the login program we would like to run.</param>
    /// <returns>The operation status of the login program.</returns>
    /// <exception cref="ApiException">
    /// It is thrown when the response success value is false.
    /// </exception>
    public OperationStatus RunProgram(int programType)
    {
      // Verbose is always true here, and the service call blocks until it returns.
      var response = _apiService.RunLoginProgram(new RunLoginProgramRequest { CoreObjectId = CoreObjectId, ProgramType = programType, Verbose = true });

      if (!response.Success)
      {
        throw new ApiException(string.Format("Running the login program failed: {0}", response.ErrorMessage));
      }

      // A successful call can still report a non-Ok status, so callers must check the returned
      // value as well as catching exceptions.
      return response.OperationStatus;
    }

    /// <summary>
    /// Gets a <see cref="ProjectCenterUi"/> Object from a <see cref="ProjectCenterInfo"/> Object.
    /// </summary>
    /// <param name="projectCenterInfo">An Api <see cref="ProjectCenterInfo"/> object which can be retrieved by the Info methods</param>
    /// <returns>An <see cref="ProjectCenterUi"/> Object</returns>
    /// <exception cref="ApiException">
    /// It is thrown when:
    /// <ul>
    /// <li>The type of the actual object (projectCenter (=true) or projectCenterFavoriteProjects (=false)) is different from the projectCenter parameter.</li>
    /// <li>CoreObjectId of the given info object is not in the coreObjects dictionary.</li>
    /// <li>The type of an object element in array is not <see cref="ProjectCenterInfo"/>.</li>
    /// <li>There is more than one <see cref="ProjectCenterInfo"/> object in the list.</li>
    /// </ul>
    /// </exception>
    /// <example>
    /// (C#) This is a simple example. For more detailed code snippets, see the HowTos.
    /// <code>
    /// string lkGuidToSearchFor = ...;
    /// var projectCenterInfo = loginScope.GetProjectCenterInfos().SelectProjectCenter();
    /// var projectCenterUi = loginScope.GetProjectCenter(projectCenterInfo);
    /// </code>
    /// </example>
    public ProjectCenterUi GetProjectCenter(ProjectCenterInfo projectCenterInfo)
    {
      // The cast assumes the base lookup returned a ProjectCenterUi, which GetProjectCenterObject
      // below guarantees for children created by this class.
      return (ProjectCenterUi)GetChildCoreObject(projectCenterInfo);
    }

    /// <summary>
    /// Factory method to create child objects. This assumes that the given info object does not have any path info,
    /// because it belongs to the LoginScope.
    /// </summary>
    /// <param name="coreInfo">The ICoreInfo instance to be used for this child</param>
    /// <returns>The new child</returns>
    protected internal override CoreObjectBase CreateNewChild(ICoreInfo coreInfo)
    {
      // An empty path marks children of the login scope as top-level objects that have no path
      // prefix.
      return CreateNewChildWithPath(coreInfo, string.Empty);
    }

    /// <summary>
    /// Factory method to create an api project center object
    /// </summary>
    /// <param name="newCoreObjectId">Id for the new object</param>
    /// <param name="projectCenterInfo">Info for the project's center</param>
    /// <param name="projectDirectoryInfo">Info for the projects directory</param>
    /// <returns>The new project center object</returns>
    protected override CoreObjectBase GetProjectCenterObject(Guid newCoreObjectId, ProjectCenterInfo projectCenterInfo, ProjectDirectoryInfo projectDirectoryInfo)
    {
      // Overriding this factory makes project centers created under a login scope come back as
      // ProjectCenterUi, which GetProjectCenter depends on for its cast.
      return new ProjectCenterUi(_apiService, newCoreObjectId, this, projectCenterInfo, projectDirectoryInfo);
    }
  }
}
