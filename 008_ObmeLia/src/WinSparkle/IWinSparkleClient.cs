/*
 * Mirrors the native updater calls one-to-one, so SparkleService can be given any implementation;
 * set_ecdsa_pub_pem alone among the setters returns an int, and the three callback setters accept
 * null.
 */
using System;

namespace ObmeLia.WinSparkle
{
    public interface IWinSparkleClient
    {
        void init();

        void cleanup();

        void set_appcast_url(string url);

        void set_automatic_check_for_updates(int state);

        void set_update_check_interval(int seconds);

        int set_ecdsa_pub_pem(string key);

        int get_automatic_check_for_updates();

        int get_update_check_interval();

        long get_last_check_time();

        void check_update_with_ui();

        void check_update_without_ui();

        void check_update_silently();

        void set_did_find_update_callback(Action callback);

        void set_did_not_find_update_callback(Action callback);

        void set_error_callback(Action callback);
    }
}
