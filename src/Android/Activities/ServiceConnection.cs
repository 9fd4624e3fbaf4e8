/*
 * Links a PlayerActivity to a BackgroundPlayerService through Android service binding. On connect
 * it stores the binder and service on the activity, registers the activity with the service for
 * progress updates, then asks the service to push its state. On disconnect it clears the binder
 * and bound flag.
 */
using System;
using Android.Content;
using Android.OS;

namespace GARRITIX.Android.Activities
{
    internal class ServiceConnection : Java.Lang.Object, IServiceConnection
    {
        private PlayerActivity activity;

        public ServiceConnection(PlayerActivity activity)
        {
            this.activity = activity;
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            System.Console.WriteLine("OnServiceConnected!!!!!!!!!!!!!!");
            // A binder of any other type makes this null, so the activity stays unbound.
            var playerServiceBinder = service as BackgroundPlayerService.ServiceBinder;
            if (playerServiceBinder != null)
            {
                activity.isBound = true;
                activity.binder = playerServiceBinder;
                activity.service = playerServiceBinder.GetService();
                activity.service.playerActivity = activity;
                activity.service.SetIProgressUpdate(activity);
                // Runs last, so the activity is already registered when the state update is sent.
                activity.service.UpdateActivityState();
            }
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            System.Console.WriteLine("OnServiceDisconnected");
            activity.binder = null;
            activity.isBound = false;
        }
    }
}
