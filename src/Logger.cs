/*
 * Static logging entry points for game events, where LogError tags the message and passes it on
 * with the game id, and SendLog deletes the pending-send log file.
 */
using UnityEngine;

public class Logger : SingletonBehaviour<Logger>
{
    private static NetworkHelper networkHelper = new NetworkHelper();
    private const string LogsFileGames = "LogsFileGames";
    private const string LogsForSendFileName = "LogsForSend";

    public static void Log(string message, long gameId)
    {
    }

    public static void LogError(string message, long gameId)
    {
        message = "[ERROR] " + message;
        Log(message, gameId);
    }

    public void SendLog()
    {
        StorageHandler.DeleteFile(LogsForSendFileName + ".txt");
    }
}
