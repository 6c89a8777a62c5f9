/*
 * On a Windows player running one exact Unity version, registers a quit handler that runs once.
 * The handler checks a native DLL beside the plugin against a SHA-256 digest, loads it while
 * resolving its dependencies only from System32, calls its exported function, and logs the result.
 * Read and access errors are logged instead of thrown.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using UnityEngine;

namespace REPOJapaneseTranslation;

internal static class WindowsQuitGuard
{
    /// <summary>
    /// This flag tells LoadLibraryExW to resolve the DLL's dependencies only from System32.
    /// </summary>
    private const uint LoadLibrarySearchSystem32 = 0x00000800;
    /// <summary>
    /// Compared case-insensitively with the hex digest of the file.
    /// </summary>
    private const string ExpectedHash = "90B2B9249C315E3F491E6130A7B3FAB50F4606FA9B17004A6402B3D39EA4E209";

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int GuardClosingPlayerWindows();

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
    private static extern IntPtr LoadLibraryExW(string path, IntPtr file, uint flags);

    [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
    private static extern IntPtr GetProcAddress(IntPtr module, string name);

    internal static void Register()
    {
        // Any other platform or Unity version never subscribes to the quit event.
        if (Application.platform == RuntimePlatform.WindowsPlayer && Application.unityVersion == "6000.3.17f1")
            Application.quitting += OnQuitting;
    }

    internal static void Unregister()
    {
        Application.quitting -= OnQuitting;
    }

    private static void OnQuitting()
    {
        // Unsubscribing first makes the handler run at most once.
        Unregister();
        string directory = Path.GetDirectoryName(Plugin.Instance.Info.Location);
        string path = Path.Combine(directory, "REPOJPQuitGuard.dll");

        try
        {
            using FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            using SHA256 sha = SHA256.Create();
            // BitConverter produces uppercase hex pairs joined by dashes, and removing the dashes
            // gives the 64-character form.
            string hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
            if (!string.Equals(hash, ExpectedHash, StringComparison.OrdinalIgnoreCase))
            {
                Plugin.Log.LogWarning("終了時の保護DLLがこのバージョンの配布ファイルと一致しないため、読み込みを中止しました。");
                return;
            }

            IntPtr module = LoadLibraryExW(path, IntPtr.Zero, LoadLibrarySearchSystem32);
            // GetProcAddress runs only for a loaded module, so one null check and last-error
            // report covers both failures.
            IntPtr function = module == IntPtr.Zero ? IntPtr.Zero : GetProcAddress(module, "GuardClosingPlayerWindows");
            if (function == IntPtr.Zero)
            {
                Plugin.Log.LogWarning($"終了時の保護DLLを読み込めませんでした (Win32 {Marshal.GetLastWin32Error()})。");
                return;
            }

            int result = Marshal.GetDelegateForFunctionPointer<GuardClosingPlayerWindows>(function)();
            // A negative value is a failing HRESULT. A positive value is logged at debug level,
            // and zero logs nothing.
            if (result < 0)
                Plugin.Log.LogWarning($"終了時に画面読み上げの接続を解除できませんでした (HRESULT 0x{result:X8})。");
            else if (result > 0)
                Plugin.Log.LogDebug($"終了時のウィンドウ保護を適用しました: {result}");
        }
        catch (IOException ex)
        {
            Plugin.Log.LogWarning("終了時の保護DLLを確認できませんでした: " + ex.Message);
        }
        catch (UnauthorizedAccessException ex)
        {
            Plugin.Log.LogWarning("終了時の保護DLLを開けませんでした: " + ex.Message);
        }
    }
}
