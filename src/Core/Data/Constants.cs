/*
 * Holds shared configuration: the VK OAuth authorize URL and its parts, user-facing Russian texts
 * for the tests and intro screens, the image cache location, and the genre name-to-id table.
 * MainActivity loads ADDRESS_FOR_AUTHORIZE and matches its redirect page, and it recreates
 * ImageCacheDirectory.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GARRITIX.Core.Data
{
    public static class Constants
    {
		public const string WITHOUT_PHOTO = "http://vk.com/images/camera_50.png";
		public const string DEVELOPER_SITE = "http://www.studio.example/";
		public const string DEVELOPER_EMAIL = "support@studio.example";

		/// <summary>
		/// These sentinel texts are compared by exact value wherever they are used, so their
		/// spelling must stay as written.
		/// </summary>
		public const string EMPTY_RESPONCE = "empty_responce";
		public const string TASK_WAS_CANCELED_RESPONCE = "The Task was canceled";

		public const string IMAGE_CACHE_DIR = "ImageCache";
		public const int APP_ID = 0; 
		public const string LASTFM_APP_KEY = "YOUR_LASTFM_API_KEY";
		public static readonly string ADDRESS_FOR_AUTHORIZE =
			(Environment.GetEnvironmentVariable("VK_OAUTH_URL") ?? "https://oauth.vk.com/") + "authorize?client_id="
			+ APP_ID + "&"
			+ "scope=" + PERMISSIONS + "&"
			+ "redirect_uri=" + REDIRECT_URI + "&"
			+ "display=" + DISPLAY + "&"
			+ "v=" + API_VERSION + "&"
			+ "response_type=" + RESPONSE_TYPE;
		
		public const string PERMISSIONS = "audio,wall,messages";
		/// <summary>
		/// MainActivity.OnPageLoaded recognizes this page by the text "oauth.vk.com/blank.html#",
		/// so changing it affects the splash handling.
		/// </summary>
		public const string REDIRECT_URI = "https://oauth.vk.com/blank.html";
		public const string DISPLAY = "mobile";
		public const string API_VERSION = "5.27";
		/// <summary>
		/// With response_type=token, the access token comes back in the redirect URL's fragment
		/// after '#'.
		/// </summary>
		public const string RESPONSE_TYPE = "token";

		/// <summary>
		/// Lusher test instruction: pick the colour you like most, and keep picking until every
		/// colour has been chosen.
		/// </summary>
		public const string LUSHER_TOAST = "Из предложенных цветов выберите тот, который Вам больше всего нравится." + 
            "Продолжайте выбор до тех пор, пока все цвета не будут Вами выбраны.";

		/// <summary>
		/// Intro screen texts; the embedded \n characters set the line breaks.
		/// </summary>
		public const string INTRO_LOGO_TITLE = "Добро пожаловать \n в музыкальный плеер";
		public const string INTRO_LOGO_TEXT = "Всего несколько шагов,\n чтобы начать слушать музыку \n" +
			"под ваше настроение";

		public const string INTRO_LUSHER_TITLE = "Пройдите \n Тест Люшера";
		public const string INTRO_LUSHER_TEXT = "Тест Люшера поможет нам\n правильно подобрать для Вас\n" + 
			" музыку к вашему\n настроению";

		public const string INTRO_GENRES_TITLE = "Укажите свои \n предпочтения в музыке";
		public const string INTRO_GENRES_TEXT = "Это даст возможность нам\n ещё более точно подобрать музыку\n" +
            " под момент";

		public const string INTRO_INFO_TITLE = "Исследуйте мир музыки";
		public const string INTRO_INFO_TEXT = "Пользуйтесь поиском, чтобы найти\n музыку, смотрите информацию\n" +
			" об исполнителе, смахнув экран влево";

		public const string INTRO_SHARE_TITLE = "Делитесь с друзьями \n и сохраняйте музыку";
		public const string INTRO_SHARE_TEXT = "Кнопки \"Нравится\" и \"Не нравится\" помогают плееру лучше настроиться на Ваше состояние.\n" +
			" Кнопка  отправляет композицию другу или Вам на стену.\n" +
			" Кнопка  добавляет композицию Вам в \"Мои аудиозаписи\" ВКонтакте.";

		public const string NetworkErrorMessage = "Нет интернет-соединения";
		/// <summary>
		/// Expression-bodied, so the Personal folder path is looked up on every access.
		/// </summary>
		public static string DocumentsPath => Environment.GetFolderPath (Environment.SpecialFolder.Personal);

		/// <summary>
		/// Recomputed on each read as DocumentsPath plus "ImageCache". MainActivity deletes and
		/// recreates this folder.
		/// </summary>
		public static string ImageCacheDirectory{
			get{ return Path.Combine (DocumentsPath, IMAGE_CACHE_DIR); }
		}



		/// <summary>
		/// Returns a fresh dictionary on each call, so callers may change it freely. There are 21
		/// entries and the ids skip 20: Speech is 19, then Alternative is 21.
		/// </summary>
		public static Dictionary<string, int> GetGenresDictionary()
        {
			return new Dictionary<string, int>() 
			{
				{"Rock", 1},
				{"Pop", 2},
				{"Rap & Hip-Hop", 3},
				{"Easy Listening", 4},
				{"Dance & House", 5},
				{"Instrumental", 6 },
				{"Metal", 7 },
				{"Dubstep", 8 },
				{"Jazz & Blues", 9 },
				{"Drum & Bass", 10 },
				{"Trance", 11 },
				{"Chanson", 12 },
				{"Ethnic", 13 },
				{"Acoustic & Vocal", 14 },
				{"Reggae", 15 },
				{"Classical", 16 },
				{"Indie Pop", 17 },
				{"Other", 18 },
				{"Speech", 19},
				{"Alternative", 21},
				{"Electropop & Disco", 22 }
            };
        }

        /// <summary>
        /// Returns only the genre names, in the dictionary's enumeration order.
        /// DatabaseRepository.GetGenresList instead returns the chosen ids.
        /// </summary>
        public static List<string> GetGenresList()
        {
            Dictionary<string, int> genresDictionary = GetGenresDictionary();

            List<string> genresList = new List<string>();

            foreach (var genre in genresDictionary)
            {
                genresList.Add(genre.Key);
            }
            return genresList;
        }
    }
}
