namespace BrisaNex.ViewsHelpers.AdditionalClasses
{
    /// <summary>
    /// Состояние шага задачи
    /// </summary>
    public enum TaskState
    {
        TaskProgress,
        TaskError,
        TaskSuccessfullyCompleted
    }
}
