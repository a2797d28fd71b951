using System.Threading.Tasks;

namespace Common.DependencyServiceInterfaces
{
    public interface ILogFilePickerService
    {
        /// <summary>
        /// Returns null when the log was not saved.
        /// </summary>
        Task<string> Save(string logJson);
    }
}
