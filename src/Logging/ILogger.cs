/*
 * Logging contract with four severity levels, each taking a finished message string.
 */
namespace BraroTec.ProcessingService.Common.Logging
{
    public interface ILogger
    {
        void Error(string message);

        void Info(string message);

        void Trace(string message);

        void Warning(string message);
    }
}
