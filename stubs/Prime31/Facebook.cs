// Stand-in for Prime31's Facebook plug-in (Social Networking): there is never a Facebook session,
// so sign-in does nothing and every question is answered at once without a user.
using System;
using UnityEngine;

namespace Prime31
{
	public class FacebookMeResult
	{
		public string id;
	}

	public class Facebook
	{
		public static Facebook instance = new Facebook();

		/// <summary>Answers with an error and no user.</summary>
		public void getMe(Action<string, FacebookMeResult> completionHandler)
		{
			if (completionHandler != null) completionHandler("no Facebook session", null);
		}

		/// <summary>Answers with no picture.</summary>
		public void fetchProfileImageForUserId(string userId, Action<Texture2D> completionHandler)
		{
			if (completionHandler != null) completionHandler(null);
		}
	}

	public static class FacebookCombo
	{
		public static void init() { }

		/// <summary>The sign-in dialog cannot open: the session stays invalid.</summary>
		public static void login() { }

		public static bool isSessionValid() { return false; }
	}
}
