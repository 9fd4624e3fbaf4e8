/*
 * Plays a server-supplied playlist with MediaPlayer as a started and bound Android service, and
 * reports playback state to an attached PlayerActivity. A client binds through ServiceBinder and
 * sets playerActivity. InitPlayList loads a playlist and calls Next, which fetches a track and
 * calls Play(url). Play sets the data source, requests audio focus, takes a Wi-Fi lock, prepares
 * asynchronously and moves the service to the foreground; the Prepared handler then starts
 * playback and the progress loop. On completion the track is written to the database, and playback
 * either repeats it once or advances; likeSet and repeatSet hold the current track's state and are
 * cleared on each track change.
 */
using Android.App;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Net.Wifi;
using Android.Net;
using System.Threading.Tasks;
using System;
using Android.Content;
using GARRITIX.Core;
using GARRITIX.Core.Models;
using GARRITIX.Android.Activities;
using System.Collections.Generic;
using GARRITIX.Core.Data;
using GARRITIX.Core.Client;

namespace GARRITIX.Android
{
    /// <summary>
    /// The intent filter lets the service be started by that action string as well as by its class.
    /// </summary>
    [Service]
    [IntentFilter(new String[] { "garritix.android.backgroundplayerservice" })]
    public class BackgroundPlayerService : Service, AudioManager.IOnAudioFocusChangeListener
    {
        /* константа для проверки статуса работает сервис или нет*/
        public const string BACKGROUND_PLAYER_RUNNING = "background_player_running";
        // Every foreground notification uses this one id, so each new track's notification
        // replaces the previous one instead of adding another.
        const int NotificationId = 1;
        // Created once in OnCreate; OnBind hands this same instance to every client.
        ServiceBinder binder;
        // Set by the bound screen and cleared in OnUnbind, so every UI call in this class checks
        // it for null first.
        public PlayerActivity playerActivity;//родительское активити

        // Created in IntializePlayer and set to null by DeletePlayer; UpdateActivityState and a
        // focus gain rebuild it when it is null.
        public MediaPlayer player;//плеер
        public Playlist playlist;//плейлист    
        //обновлятор активити
        IProgressUpdate progressUpdater;

        bool started = false;//проверка запущены ли какие-то действия в сервисе
        //token client'а
        ReceiveToken receiveToken;
        //поставил лайк для трека?
        bool likeSet = false;
        //переключил на повтор аудиозаписи?
        bool repeatSet = false;
        //поставлено ли на паузу из-за временной потери фокуса?
        bool pausedByFocusLoss = false;

        AudioManager audioManager;//manager для управления аудио
        WifiManager wifiManager;//manager для управления wifi
        // Created on the first Play and reused afterwards; OnDestroy releases it.
        WifiManager.WifiLock wifiLock;//управляет вкл-выкл wi-fi

        //инициализирует сервис
        public override void OnCreate()
        {
            base.OnCreate();
            System.Console.WriteLine("BackgroundPlayerService onCreate");
            binder = new ServiceBinder(this);
            audioManager = (AudioManager)GetSystemService(AudioService);
            wifiManager = (WifiManager)GetSystemService(WifiService);
            // Used to renew the access token when the playlist or a track request fails with a
            // token error.
            receiveToken = new ReceiveToken(this);
            // Player event handlers are attached here with +=, so IntializePlayer is otherwise
            // called only when player is null, giving each new MediaPlayer one set of handlers.
            IntializePlayer();
        }
        //вызывается при нехватке памяти
        public override void OnLowMemory()
        {
            System.Console.WriteLine("OnLowMemory!!!!!!!!!");
        }
        //инициализирует сервис
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            System.Console.WriteLine("StartCommandResult " + startId);
            // Returning Sticky asks Android to recreate the service if it is killed while started.
            started = true;
            // We want this service to continue running until it is explicitly stopped, so return sticky.
            return StartCommandResult.Sticky;
        }
        //загружает плейлист
        public async void InitPlayList()
        {
            System.Console.WriteLine("InitPlayList");
            // Stops and resets any current track before the playlist object is replaced.
            Stop();
            playlist = new Playlist();
            // The activity is also the progress updater, so progress and playback errors go to the
            // same screen.
            if (playerActivity != null)
                SetIProgressUpdate(playerActivity);
            Answer<bool> ans = await playlist.SetNewPlaylist();
            if (ans.HaveError())
            {
                System.Console.WriteLine("Error=" + ans.GetErrorMessage());
                // Only this server message causes a retry: the token is renewed, the method waits
                // 1500 ms and calls itself again, and this repeats for as long as the server
                // returns that message.
                if (ans.GetErrorMessage().Contains("access_token was given to another ip address"))
                {
                    receiveToken.renewTokien();
                    await Task.Delay(1500);
                    InitPlayList();
                }
                else
                {
                    // Any other error only hides the loading indicator, leaving nothing playing.
                    if (playerActivity != null)
                        playerActivity.HideLoading();
                }
            }
            else
            {
                System.Console.WriteLine("have playlist");
                // A successful load starts playback by fetching the first track through Next.
                Next();
            }
        }
        //предыдущая запись
        async void Previous()
        {
            System.Console.WriteLine("Previous()");
            if (playerActivity != null)
                playerActivity.ShowLoading();
            // Reset returns the MediaPlayer to its idle state, which SetDataSourceAsync in Play
            // requires; Play would also return early if a track were still playing.
            Stop();
            try
            {
                Answer<Audio> result = await playlist.PreviousAudio();

                if (result.HaveError())
                {
                    System.Console.WriteLine("Next Error=" + result.GetErrorMessage());
                    if (playerActivity != null)
                        playerActivity.ShowErrorDialog(result.GetErrorMessage());
                }
                else
                {
                    // Removes characters in a fixed code range from the artist name before it is
                    // shown or stored.
                    result.Content.Artist = this.DeleteWrongSymbols(result.Content.Artist);
                    if (playerActivity != null)
                        playerActivity.SetAudioParams(result.Content);
                    // Play is async void and is not awaited, so the UI updates below run before
                    // the track is prepared.
                    Play(result.Content.Url);
                    if (playerActivity != null)
                    {
                        playerActivity.btnControl.SetBackgroundResource(Resource.Drawable.button_pause);
                        playerActivity.seekBar.Max = result.Content.Duration;
                        playerActivity.GetArtistInfo(result.Content);
                    }
                }
                if (playerActivity != null)
                {
                    // Runs after both success and error, so the screen leaves the loading state
                    // either way.
                    playerActivity.SetDefaultState();
                    playerActivity.HideLoading();
                }
                // Clearing the flags here means a like or repeat never carries over to the new
                // track; callers that must store the like call AddCurrentAudioToDB before Next or
                // Previous.
                likeSet = false;
                repeatSet = false;
            }
            catch (AccessViolationException)
            {
                // A token failure renews the token and retries by calling Previous again.
                receiveToken.renewTokien();
                Previous();
            }
        }
        //следующая запись
        async void Next()
        {
            System.Console.WriteLine("Next()");
            if (playerActivity != null)
                playerActivity.ShowLoading();
            Stop();
            try
            {
                Answer<Audio> result = await playlist.NextAudio();

                if (playerActivity != null)
                {
                    // Loading is hidden before the result is checked, so both the error and
                    // success paths show a ready screen.
                    playerActivity.HideLoading();
                    playerActivity.SetDefaultState();
                }
                likeSet = false;
                repeatSet = false;
                if (result.HaveError())
                {
                    System.Console.WriteLine("Next Error=" + result.GetErrorMessage());

                    if (playerActivity != null)
                    {
                        System.Console.WriteLine("Error: " + result.GetErrorMessage());
                        playerActivity.ShowErrorDialog(result.GetErrorMessage());
                    }
                }
                else
                {
                    // Only the artist is cleaned; the title is passed on as received.
                    result.Content.Artist = this.DeleteWrongSymbols(result.Content.Artist);
                    Play(result.Content.Url);

                    if (playerActivity != null)
                        playerActivity.OnStartPlaying(result.Content);
                }
            }
            catch (AccessViolationException)
            {
                // Same token-renewal retry as Previous, with no count on the number of attempts.
                receiveToken.renewTokien();
                Next();
            }
        }
        //обновляет состяние активити
        public void UpdateActivityState()
        {
            // Recreates the player if DeletePlayer released it while the service stayed alive.
            if (player == null)
            {
                System.Console.WriteLine("player==null");
                IntializePlayer();
            }
            if (playlist == null)
            {
                System.Console.WriteLine("playlist==null");
            }
            if (playlist != null && playlist.CurrentAudio == null)
            {
                System.Console.WriteLine("playlist.CurrentAudio==null)");
            }
            // With a current track, the screen is rebuilt from service state; for example, after a
            // like, likeSet is true and the like button is shown disabled.
            if (playerActivity != null && playlist != null && playlist.CurrentAudio != null)
            {
                playerActivity.HideLoading();
                playerActivity.SetDefaultState();
                playerActivity.SetLikeButtonEnabled(!likeSet);
                playerActivity.SetRepeatButtonEnabled(!repeatSet);
                playerActivity.OnStartPlaying(playlist.CurrentAudio);
                UpdateProgress();
            }
            else
            {
                // With no playlist or no current track, a new playlist is loaded, which also
                // starts playback.
                InitPlayList();
            }
        }
        //инициализируем плеер
        void IntializePlayer()
        {
            // An existing player is reused, and only its stream type and wake mode are set again.
            if (player == null)
                player = new MediaPlayer();
            player.SetAudioStreamType(Stream.Music);
            // A partial wake lock keeps the CPU running during playback while the screen is off;
            // Android requires the WAKE_LOCK permission for this.
            player.SetWakeMode(ApplicationContext, WakeLockFlags.Partial);
            //устанавливаем слушателей плеера
            //как библиотека проиграет запись
            player.Prepared += (sender, args) =>
            {
                // Runs when PrepareAsync from Play finishes; playback starts only here, and
                // UpdateProgress begins the one-second progress loop.
                System.Console.WriteLine("Prepared");
                player.Start();
                UpdateProgress();
            };
            //как библиотека устанавливает запись
            player.SeekComplete += (sender, e) =>
            {
                // Reports the new position after a seek and, while playing, keeps the progress
                // loop running.
                UpdateProgress();
            };
            //заканчивен ли плейлист
            player.Completion += (sender, args) =>
            {
                System.Console.WriteLine("OnCompletion " + player.CurrentPosition + " isPlaying=" + player.IsPlaying);
                System.Console.WriteLine("current: " + playlist.CurrentAudio.Artist + " " + playlist.CurrentAudio.Title);
                // The finished track is stored with its like before Next clears likeSet.
                AddCurrentAudioToDB();
                if (repeatSet)
                {
                    // Resetting to idle lets Play set the same URL as a new data source.
                    Stop();
                    Play(playlist.CurrentAudio.Url);
                    if (playerActivity != null)
                    {
                        playerActivity.seekBar.Max = playlist.CurrentAudio.Duration;
                        playerActivity.btnRepeat.Enabled = true;
                    }
                    // Repeat applies once: the flag is cleared and the repeat button is enabled
                    // again for the next request.
                    repeatSet = false;
                }
                else
                {
                    //начинаем проигрывать следующий файл в плейлисте
                    Next();
                }
            };

            player.Error += (sender, args) =>
            {
                // playback error
                System.Console.WriteLine("Error in playback resetting: " + args.What);
                // After an error the player is reset to idle, so nothing plays until the next
                // Play(url).
                Stop();
                if (progressUpdater != null)
                {
                    // What and Extra are passed on unchanged to the screen.
                    progressUpdater.OnError(args.What, args.Extra);
                }
            };
        }
        //добавляем аудиозапись в плейлист и проигрываем
        public void AddAndPlayAudio(string newAudio)
        {
            // The outgoing track is stored before the playlist changes, and Next then fetches the
            // following track.
            AddCurrentAudioToDB();
            playlist.AddToPlaylist(newAudio);
            Next();
        }
        /// <summary>
        /// добавляет аудиозапись в базу данных
        /// </summary>
        private void AddCurrentAudioToDB()
        {
            // Without a current track nothing is written, which happens before the first track
            // loads.
            if (playlist.CurrentAudio == null)
            {
                System.Console.WriteLine("playlist.CurrentAudio == null");
                return;
            }
            System.Console.WriteLine("playlist.CurrentAudio =" + playlist.CurrentAudio.OwnerId + " " + playlist.CurrentAudio.AudioId);
            // The track is added first, and the like is written only if SetLike was called for it.
            DatabaseRepository.AddNewAudio(playlist.CurrentAudio);
            System.Console.WriteLine("Add to Db " + playlist.CurrentAudio.Artist + ", " + playlist.CurrentAudio.Title + "with like:" + likeSet);
            if (likeSet)
            {
                DatabaseRepository.SetLike(playlist.CurrentAudio);
            }

        }
        //устанавливаем обновлятор activity-шки
        public void SetIProgressUpdate(IProgressUpdate progressUpdater)
        {
            this.progressUpdater = progressUpdater;
        }
        //проигрываем запись
        public async void Play(string url)
        {
            System.Console.WriteLine("play=" + url);
            // Returns without changing the source while audio is playing, so callers Stop first.
            if (player.IsPlaying)
            {
                System.Console.WriteLine("isplaying");
                return;
            }
            try
            {
                await player.SetDataSourceAsync(ApplicationContext, global::Android.Net.Uri.Parse(url));
                // This service is registered as the focus listener; a refused request is only
                // logged, and playback still continues.
                global::Android.Media.AudioFocusRequest result = audioManager.RequestAudioFocus(this, global::Android.Media.Stream.Music, AudioFocus.Gain);
                if (result != AudioFocusRequest.Granted)
                {
                    System.Console.WriteLine("Could not get audio focus");
                }
                System.Console.WriteLine("after SetDataSourceAsync");
                // The Wi-Fi lock keeps the radio active while audio streams from the URL.
                AquireWifiLock();
                // Returns at once; the Prepared handler starts playback.
                player.PrepareAsync();
                // Reads playlist.CurrentAudio for the notification text, so it needs the current
                // track set.
                StartForeground();

            }
            catch (Exception ex)
            {
                // Any failure in these steps, including an invalid player state, is logged and
                // leaves the player without a started track.
                System.Console.WriteLine("Unable to start playback: " + ex);
            }
        }
        //ставит wifi lock
        void AquireWifiLock()
        {
            if (wifiLock == null)
            {
                // Full mode keeps Wi-Fi fully active while the lock is held.
                wifiLock = wifiManager.CreateWifiLock(global::Android.Net.WifiMode.Full, "xamarin_wifi_lock");
            }
            // The lock is held once however many tracks play; OnDestroy releases it.
            if (!wifiLock.IsHeld)
                wifiLock.Acquire();
        }
        //ставит на паузу, если возможно
        public void Pause()
        {
            // Pauses only while playing, so calling it when paused or released does nothing.
            if (player != null && player.IsPlaying)
            {
                player.Pause();
            }
        }
        //проигрывает, если возможно
        public void Play()
        {
            if (player != null && !player.IsPlaying)
            {
                // Resumes the prepared track without preparing it again, and restarts the progress
                // loop, which ends whenever playback stops.
                player.Start();
                UpdateProgress();
            }
        }
        //обновляет информацию о том как прошло время
        public void SeekTo(int msec)
        {
            // A seek is applied only while playing; a seek requested while paused is dropped.
            if (player.IsPlaying)
            {
                System.Console.WriteLine("SeekTo " + msec);
                player.SeekTo(msec);
            }
            else
            {
                System.Console.WriteLine("not playing");
            }
        }
        //удаляет плеер
        public void DeletePlayer()
        {
            if (player != null)
            {
                // Release frees the native player; setting the field to null lets Stop, Pause and
                // Play() detect the released player.
                player.Release();
                player = null;
            }
        }
        //устанавливает сервис в foreground режим
        private void StartForeground()
        {
            // Tapping the notification opens PlayerActivity; UpdateCurrent updates an existing
            // matching PendingIntent instead of making a new one.
            PendingIntent pendingIntent = PendingIntent.GetActivity(ApplicationContext, 0,
            new Intent(ApplicationContext, typeof(PlayerActivity)), PendingIntentFlags.UpdateCurrent);
            //builder   
            global::Android.App.Notification notification = new global::Android.App.Notification
            {
                // The ticker shows the text "Artist-Title", for example "A-B" for artist A and
                // title B.
                TickerText = new Java.Lang.String(playlist.CurrentAudio.Artist + "-" + playlist.CurrentAudio.Title),
                Icon = Resource.Drawable.musicApp24
            };
            // OngoingEvent keeps the user from dismissing the notification while the service is in
            // the foreground.
            notification.Flags |= NotificationFlags.OngoingEvent;
            notification.SetLatestEventInfo(ApplicationContext, "Muse Insight", playlist.CurrentAudio.Artist + "-" + playlist.CurrentAudio.Title, pendingIntent);
            StartForeground(NotificationId, notification);
        }
        //обновляет состояние прогресса плеера
        public async void UpdateProgress()
        {
            // Loops by calling itself every second and stops as soon as the screen is gone,
            // playback stops, no updater is set or the updater reports that no update is needed.
            if (playerActivity != null && player.IsPlaying && progressUpdater != null && progressUpdater.NeedToUpdate())
            {
                await Task.Delay(1000);
                // Checked again after the delay because OnUnbind or DeletePlayer may have cleared
                // these values in the meantime.
                if (playerActivity != null && player != null && progressUpdater != null)
                {
                    progressUpdater.UpdateProgress(player.CurrentPosition);
                    UpdateProgress();
                }
            }
        }
        //останавливает плеер
        public void Stop()
        {
            if (player == null)
            {
                return;
            }
            // Stop is called only while playing, but Reset follows in every case and returns a
            // paused, prepared or stopped player to idle.
            if (player.IsPlaying)
            {
                player.Stop();
            }
            player.Reset();
        }
        //устанавливает состояние, что на эту запись поставили лайк
        public void SetLike()
        {
            // Only records the like; the database write happens later in AddCurrentAudioToDB, on
            // completion, skip or add.
            if (playlist.CurrentAudio != null)
            {
                likeSet = true;
            }
        }
        //устанавливает состояние, что на эту запись поставили дизлайк и переходим к следующей записи 
        public void SetDislike()
        {
            // A dislike is written at once and the track is skipped; AddCurrentAudioToDB is not
            // called, so a pending like for this track is not stored.
            if (playlist.CurrentAudio != null)
            {

                DatabaseRepository.AddNewAudio(playlist.CurrentAudio);
                DatabaseRepository.SetDislike(playlist.CurrentAudio);
                Next();
            }
        }
        //перешли к следующей песни
        public void Forward()
        {
            if (playlist == null)
            {
                return;
            }
            if (playlist.CurrentAudio != null)
            {
                // A skipped track is stored like a finished one and also marked as rewinded before
                // moving on.
                AddCurrentAudioToDB();
                DatabaseRepository.SetRewinded(playlist.CurrentAudio);
            }
            Next();
        }
        //устанавливает состояние, что надо проиграть запись еще раз
        public void SetRepeat()
        {
            // The flag is read once in the Completion handler, which replays the track and then
            // clears it.
            if (playlist.CurrentAudio != null)
            {
                repeatSet = true;
            }
        }
        //переходим к предыдущей записи, если возможно
        public void Rewind()
        {
            // Does nothing at the start of the playlist, when there is no previous track.
            if (playlist.HavePrevious())
            {
                Previous();
            }
        }

        /*Rebaing service- биндинг и анбайндинг*/
        //привязывает сервис
        public override IBinder OnBind(Intent intent)
        {
            System.Console.WriteLine("OnBind");
            return binder;
        }
        //переподключает сервис
        public override void OnRebind(Intent intent)
        {
            base.OnRebind(intent);
            System.Console.WriteLine("OnRebind");
        }
        //отвязывает сервис
        public override bool OnUnbind(Intent intent)
        {
            System.Console.WriteLine("OnUnbind");
            // The screen is detached, so later playback events no longer touch it.
            playerActivity = null;
            // Returning the base result, which is false for Service, means Android calls OnBind
            // rather than OnRebind when a client binds again.
            return base.OnUnbind(intent);
        }
        //удаляет сервис
        public override void OnDestroy()
        {
            base.OnDestroy();
            // The player is released before the Wi-Fi lock is let go, and passing true to
            // StopForeground also removes the notification.
            DeletePlayer();
            playlist = null;
            if (wifiLock != null && wifiLock.IsHeld)
                wifiLock.Release();
            System.Console.WriteLine("OnDestroy BackgroundPlayerService");
            //убираем из foreground
            StopForeground(true);

        }
        //слушатель фокуса для приложения
        public void OnAudioFocusChange(global::Android.Media.AudioFocus focusChange)
        {
            System.Console.WriteLine("OnAudioFocusChange " + focusChange);
            switch (focusChange)
            {
                case AudioFocus.Gain:
                    // A gain with a released player gets a new player with no source; nothing
                    // starts, because pausedByFocusLoss is false unless the old player was
                    // playing.
                    if (player == null)
                    {
                        System.Console.WriteLine("player==null");
                        IntializePlayer();
                    }

                    // Gain is also delivered after a transient loss, so playback that the loss
                    // paused resumes and ducked volume is restored.
                    if (!player.IsPlaying && pausedByFocusLoss)
                    {
                        // Resumes only when the transient loss had paused a playing track, so a
                        // track the user paused stays paused.
                        player.Start();
                    }
                    pausedByFocusLoss = false;

                    // Restores full volume after ducking, whether or not playback was lowered.
                    player.SetVolume(1.0f, 1.0f);//Turn it up!
                    break;
                case AudioFocus.Loss:
                    // A permanent loss resets the player, so regaining focus does not resume the
                    // old track.
                    Stop();
                    break;
                case AudioFocus.LossTransient:
                    // Records whether the track was playing before pausing, so a track that was
                    // already paused is not resumed on gain.
                    pausedByFocusLoss = player != null && player.IsPlaying;
                    Pause();
                    break;
                case AudioFocus.LossTransientCanDuck:
                    // Ducking lowers both channels to 10 percent and applies only while playing.
                    if (player.IsPlaying)
                    {
                        //Lower the volume, keep playing
                        player.SetVolume(0.1f, 0.1f);
                    }
                    break;
            }
        }
        //удаляет ошибочные символы из строки
        private string DeleteWrongSymbols(string str)
        {
            System.Console.WriteLine(" DeleteWrongSymbols");
            List<char> wrongSymbols = new List<char>();
            // Collects every character whose code is above 8500 and below 12000; the bounds are
            // exclusive.
            foreach (char symbol in str)
            {
                if (symbol > 8500 && symbol < 12000)
                    wrongSymbols.Add(symbol);
            }
            // Without such characters the same string is returned unchanged.
            if (wrongSymbols.Count == 0)
            {
                System.Console.WriteLine("after DeleteWrongSymbols");
                return str;
            }
            // Each pass removes one occurrence, and duplicates appear in the list once each; for
            // example, two characters of code 9000 give two entries and both are removed.
            foreach (char symbol in wrongSymbols)
            {
                System.Console.WriteLine("wrongSymbol=" + symbol);
                if (str.Contains(symbol.ToString()))
                {
                    int index = str.IndexOf(symbol);
                    System.Console.WriteLine("index of " + symbol + "= " + index);
                    str = str.Remove(index, 1);
                }
            }
            System.Console.WriteLine("result=" + str);
            System.Console.WriteLine("after DeleteWrongSymbols");
            return str;
        }

        // Lets bound clients in the same process reach the service instance through GetService.
        public class ServiceBinder : Binder
        {
            BackgroundPlayerService _service;

            public ServiceBinder(BackgroundPlayerService service)
            {
                _service = service;
            }

            public BackgroundPlayerService GetService()
            {
                return _service;
            }
        }


    }
}
