/*
 * Implements the client by forwarding each method directly to the matching export of
 * WinSparkle.dll through P/Invoke, with no added logic, checks or state. All imports use the cdecl
 * calling convention; the two string parameters are marshaled as ANSI, and Action callbacks are
 * marshaled as native function pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace ObmeLia.WinSparkle
{
    public class WinSparkleClient : IWinSparkleClient
    {
        /// <summary>
        /// The DLL is loaded on the first call to any of these imports, so a missing WinSparkle.dll
        /// surfaces as DllNotFoundException at that call rather than at construction.
        /// </summary>
        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void win_sparkle_init();

        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void win_sparkle_cleanup();

        /// <summary>
        /// CharSet.Ansi converts the managed string to a null-terminated single-byte copy for the
        /// duration of the call; characters outside the system code page may not survive the
        /// conversion.
        /// </summary>
        [DllImport("WinSparkle.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void win_sparkle_set_appcast_url(string url);

        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void win_sparkle_set_automatic_check_for_updates(int state);

        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void win_sparkle_set_update_check_interval(int seconds);

        [DllImport("WinSparkle.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int win_sparkle_set_ecdsa_pub_pem(string key);

        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int win_sparkle_get_automatic_check_for_updates();

        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int win_sparkle_get_update_check_interval();

        /// <summary>
        /// long is 64-bit in C#, so this signature expects the native function to return a 64-bit
        /// value.
        /// </summary>
        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern long win_sparkle_get_last_check_time();

        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void win_sparkle_check_update_with_ui();

        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void win_sparkle_check_update_without_ui();

        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void win_sparkle_check_update_silently();

        /// <summary>
        /// The marshaled function pointer stays valid only while the managed delegate is reachable;
        /// this class keeps no reference, so the caller must hold the delegate for as long as it is
        /// registered.
        /// </summary>
        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void win_sparkle_set_did_find_update_callback(Action callback);

        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void win_sparkle_set_did_not_find_update_callback(Action callback);

        [DllImport("WinSparkle.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void win_sparkle_set_error_callback(Action callback);

        /// <summary>
        /// Each wrapper is a single call with no exception handling, so native failures and
        /// marshaling errors propagate unchanged to the caller.
        /// </summary>
        public void init() => win_sparkle_init();

        public void cleanup() => win_sparkle_cleanup();

        public void set_appcast_url(string url) => win_sparkle_set_appcast_url(url);

        public void set_automatic_check_for_updates(int state) => win_sparkle_set_automatic_check_for_updates(state);

        public void set_update_check_interval(int seconds) => win_sparkle_set_update_check_interval(seconds);

        public int set_ecdsa_pub_pem(string key) => win_sparkle_set_ecdsa_pub_pem(key);

        public int get_automatic_check_for_updates() => win_sparkle_get_automatic_check_for_updates();

        public int get_update_check_interval() => win_sparkle_get_update_check_interval();

        public long get_last_check_time() => win_sparkle_get_last_check_time();

        public void check_update_with_ui() => win_sparkle_check_update_with_ui();

        public void check_update_without_ui() => win_sparkle_check_update_without_ui();

        public void check_update_silently() => win_sparkle_check_update_silently();

        public void set_did_find_update_callback(Action callback) => win_sparkle_set_did_find_update_callback(callback);

        public void set_did_not_find_update_callback(Action callback) => win_sparkle_set_did_not_find_update_callback(callback);

        public void set_error_callback(Action callback) => win_sparkle_set_error_callback(callback);
    }
}
