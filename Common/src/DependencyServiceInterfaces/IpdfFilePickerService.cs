/*
 * Platform export of PDF bytes to a chosen path, with an alert flag, an output-stream variant and
 * the last picked path.
 */
using System.Threading.Tasks;

namespace Common.DependencyServiceInterfaces
{
    public interface IpdfFilePickerService
    {
        Task<string> Export(string filePath, byte[] pdf, bool alert);
        string GetLastPickedPath();
        Task<string> ExportWithOpenOutputStream(string filePath, byte[] pdf);
    }
}
