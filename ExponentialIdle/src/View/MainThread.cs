/*
 * Runs UI work on the main thread: directly when the caller is already on it, otherwise queued
 * with Device.BeginInvokeOnMainThread. The id overloads drop repeat requests: an id stays in a
 * shared, locked set from acceptance until its queued action has run. Any call with that id in the
 * meantime does nothing. preAction runs at once on the caller's thread, and only when the id was
 * accepted.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace ExponentialIdle.View
{
    public static class MainThread
    {
        /// <summary>
        /// Pending ids, shared by all callers on any thread, so every access is locked.
        /// </summary>
        static HashSet<string> _tokens = new HashSet<string>();

        public static void InvokeOrQueue(Action action)
        {
            if (Xamarin.Essentials.MainThread.IsMainThread)
                action();
            else
                Device.BeginInvokeOnMainThread(action);
        }

        public static void InvokeOrQueue(string id, Action action)
        {
            bool ok = true;
            
            lock(_tokens) {
                // Add returns false when this id is already pending, which skips the whole call.
                ok = _tokens.Add(id);
            }
            if (ok) {
                InvokeOrQueue(() =>
                {
                    action();

                    lock (_tokens)
                    {
                        // Removing only after the action lets the next request with this id be
                        // accepted.
                        _tokens.Remove(id);
                    }
                });
            }
        }

        public static void InvokeOrQueue(string id, Action preAction, Action action)
        {
            bool ok = true;
            
            lock(_tokens) {
                ok = _tokens.Add(id);
            }
            if (ok) {
                preAction();
                InvokeOrQueue(() =>
                {
                    action();

                    lock (_tokens)
                    {
                        _tokens.Remove(id);
                    }
                });
            }
        }
    }
}
