using Telmelia.Lk.Api.Service.DC;

namespace Telmelia.Lk.Api.Core
{
    #region Infos

    /// <summary>
    /// What the service lists about a child object; Parent is the object that listed it.
    /// </summary>
    public interface ICoreInfo
    {
        CoreObjectBase Parent { get; set; }
    }

    /// <summary>
    /// An info that a report can name.
    /// </summary>
    public interface ICoreInfoReportable : ICoreInfo
    {
    }

    #endregion

    #region Identifiers

    /// <summary>
    /// A report type of the service.
    /// </summary>
    public class ReportItem
    {
        public ReportItem(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }
    }

    /// <summary>
    /// The element type of a new elevation.
    /// </summary>
    public class ElementType
    {
        public ElementType(int elementTypeId)
        {
            ElementTypeId = elementTypeId;
        }

        public int ElementTypeId { get; private set; }
    }

    /// <summary>
    /// The mode in which an elevation's edit dialog opens.
    /// </summary>
    public class ElevationEditMode
    {
        public ElevationEditMode(int editModeId)
        {
            EditModeId = editModeId;
        }

        public int EditModeId { get; private set; }
    }

    /// <summary>
    /// A program that the service can run on a project.
    /// </summary>
    public class ProjectRunnableProgram
    {
        public ProjectRunnableProgram(ProjectRunnableInfo info)
        {
            Id = info.Id;
            Name = info.Name;
        }

        public int Id { get; private set; }

        public string Name { get; private set; }
    }

    #endregion

    #region Basic Operations

    public enum BasicOperationMode
    {
        Copy
    }

    /// <summary>
    /// An operation offered on an elevation.
    /// </summary>
    public class BasicOperationItem
    {
        public BasicOperationItem(BasicOperationMode mode, string name, string description, bool isEnabled, string disabledReason)
        {
            Mode = mode;
            Name = name;
            Description = description;
            IsEnabled = isEnabled;
            DisabledReason = disabledReason;
        }

        public BasicOperationMode Mode { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public bool IsEnabled { get; private set; }

        public string DisabledReason { get; private set; }
    }

    #endregion
}
