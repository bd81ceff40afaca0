using Microsoft.Maps.Unity;
using UnityEngine;

/// <summary>
/// Reports a missing or invalid developer key of the MapSession.
/// </summary>
internal class DeveloperKeyValidator
{
    /// <summary>
    /// The internal MissingDeveloperKeyEvent triggered state.
    /// </summary>
    private bool missingDeveloperKeyEventTriggered;

    /// <summary>
    /// The Unity component the developer should use to report missing key events to.
    /// </summary>
    private readonly MapSession mapSession;

    /// <summary>
    /// The game object to ping in the scene after logging the message.
    /// </summary>
    private readonly GameObject gameObject;

    /// <summary>
    /// The internal MissingDeveloperKeyEvent log state.
    /// </summary>
    private readonly object lockMissingDeveloperKeyEvent = new object();

    /// <summary>
    /// The invalid key LogError message.
    /// </summary>
    private const string InvalidKeyWarning =
      "The MapSession's developer key is invalid. Provide a valid key in the MapSession inspector.";

    /// <summary>
    /// The missing key LogWarning message.
    /// </summary>
    private const string MissingKeyWarning =
      "The MapSession's developer key is missing. Provide a key in the MapSession inspector.";

    /// <summary>
    /// Create a new <see cref="DeveloperKeyValidator"/> instance.
    /// </summary>
    /// <param name="mapSession">The Unity component the developer should use to report missing key events to.</param>
    /// <param name="gameObject">The game object to ping in the scene after logging the message.</param>
    public DeveloperKeyValidator(MapSession mapSession, GameObject gameObject)
    {
        // Both values are stored as given; a null session or game object is handled when the
        // message is logged.
        this.mapSession = mapSession;
        this.gameObject = gameObject;
    }

    /// <summary>
    /// Logs the missing or invalid developer key message if it hasn't been logged yet.
    /// </summary>
    public void ValidateKey()
    {
        // The flag is checked and set under the lock, so when several threads call at once only
        // the first one logs. Every later call returns without logging, even if the key changed
        // since.
        lock (lockMissingDeveloperKeyEvent)
        {
            if (missingDeveloperKeyEventTriggered)
            {
                return;
            }

            missingDeveloperKeyEventTriggered = true;
        }

        // The game object is only passed as log context on the main thread. Off the main thread
        // the message is logged without it.
        var onMainThread = UnityTaskFactory.IsOnMainThread();

        // A non-blank key that still reaches validation counts as invalid. A null session or a
        // blank key counts as missing.
        if (!string.IsNullOrWhiteSpace(mapSession?.DeveloperKey))
        {
            if (onMainThread && (mapSession != null))
            {
                Debug.LogError(InvalidKeyWarning, gameObject);
            }
            else
            {
                Debug.LogError(InvalidKeyWarning);
            }
        }
        else
        {
            LogMissingKey(onMainThread ? gameObject : null);
        }
    }

    /// <summary>
    /// Logs the missing developer key warning to the Unity debug console.
    /// </summary>
    /// <param name="gameObject">The game object to ping in the scene after logging the message.</param>
    public static void LogMissingKey(GameObject gameObject = null)
    {
        // Passing the object lets the editor ping it when the message is selected; null logs the
        // plain warning.
        if (gameObject != null)
        {
            Debug.LogWarning(MissingKeyWarning, gameObject);
        }
        else
        {
            Debug.LogWarning(MissingKeyWarning);
        }
    }
}
