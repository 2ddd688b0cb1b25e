using UnityEngine;
using Sentry.Unity;
using Sentry;
using SytaRen.Services;

[CreateAssetMenu(fileName = "Assets/Resources/Sentry/SentryRuntimeOptionsConfiguration.asset", menuName = "Sentry/Assets/Resources/Sentry/SentryRuntimeOptionsConfiguration.asset", order = 999)] // Note: This menu item is here to circumvent a bug in Sentry.Unity!
public class SentryRuntimeOptionsConfiguration : ScriptableOptionsConfiguration
{
	string lastMessage;
	public override void Configure(SentryUnityOptions options)
	{
		Configuration config = new Configuration();
		options.Dsn = config.SENTRY_DSN;
		options.BeforeBreadcrumb = delegate (Breadcrumb crumb)
		{
			//Generic filtering rule for http logs
			if(crumb.Message.StartsWith("HTTP RESPONSE "))
			{
				//Find the "Body" in the log
				int startIndex = crumb.Message.IndexOf("Body: ");
				// A check of > 0 treats a body at index 0 as not found; a 6 added to the index
				// skips "Body: " so only the length replaces the body text.
				if(startIndex > 0)
				{
					startIndex += 6;
					int bodyLength = crumb.Message.Length - startIndex;
					// For example, "...Body: abcdef" becomes "...Body: Length 6".
					return new Breadcrumb(crumb.Message.Substring(0, startIndex) + "Length "+ bodyLength, crumb.Type, crumb.Data, crumb.Category, crumb.Level);
				}
			}
			//They duplicate most of the info - why?! they log a lot of info about the data they're sending. We just want the URL.
			if(crumb.Message.StartsWith("WWWBuilder: URL="))
			{
				int startIndex = crumb.Message.IndexOf("Body(");
				if(startIndex > 0)
				{
					//Find the end of the body description
					startIndex = crumb.Message.IndexOf(")", startIndex);
					// Keeps everything up to and including the ")" that closes the body
					// description.
					return new Breadcrumb(crumb.Message.Substring(0, startIndex + 1), crumb.Type, crumb.Data, crumb.Category, crumb.Level);
				}
			}


			// Any message over 1024 characters is cut to its first 80 characters.
			if(crumb.Message.Length > 1024)
			{
				return new Breadcrumb("Truncated: " + crumb.Message.Substring(0, 80), crumb.Type, crumb.Data, crumb.Category, crumb.Level);
			}
			return crumb;
		};
	}
}
