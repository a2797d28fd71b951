/*
 * Platform hook for quitting the app or finishing the current activity.
 */
namespace Common.DependencyServiceInterfaces
{
    public interface IExitApplication
    {
        void ExitApplication();
        void FinishActivity();
    }
}
