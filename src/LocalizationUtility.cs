using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RPA.ManagedBA
{
	/// <summary>
	/// Utility for culture and localization handling
	/// </summary>
	public static class LocalizationUtility
	{
		public static readonly CultureInfo DefaultCulture = CultureInfo.GetCultureInfo("en");

		/// <summary>
		/// Get the list of supported cultures.
		/// English language is the default and will be always added into the list.
		/// </summary>
		/// <returns>The list of supported cultures</returns>
		public static List<CultureInfo> GetSupportedCultures()
		{
			// Read a list of supported cultures
			String supportedCultureNames = "en";
			// The list is split on ';' or ','. An unknown name throws, keeping the cultures parsed
			// before it.
			var supportedCultures = new List<CultureInfo>();
			try
			{
				foreach (String cultureName in supportedCultureNames.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					supportedCultures.Add(CultureInfo.GetCultureInfo(cultureName));
				}
			}
			catch
			{
				Logger.Info("Supported cultures: Cannot parse the list '{0}'.", supportedCultureNames);
			}

			// English is appended last when absent, so the list is never empty.
			if (!supportedCultures.Contains(DefaultCulture))
			{
				supportedCultures.Add(DefaultCulture);
			}

			Logger.Info("Supported cultures: {0}", String.Join(",", supportedCultures.Select(x => x.Name)));
			return supportedCultures;
		}


		/// <summary>
		/// Get the preffered initial culture.
		/// Will be used the passed culture name.
		/// If the culture name is not passed - a current culture will be used.
		/// If the culture is not supported - a default (english) culture will be used.
		/// If a culture with a country is not supported, the culture of its language is tried.
		/// </summary>
		/// <param name="cultureName">The preffered culture name</param>
		/// <param name="supportedCultures">List of supported cultures</param>
		/// <returns>The initial culture</returns>
		public static CultureInfo GetInitialCulture(String cultureName, List<CultureInfo> supportedCultures)
		{
			CultureInfo culture;
			if (!String.IsNullOrEmpty(cultureName))
			{
				try
				{
					// An unknown name throws and falls through to the current culture.
					culture = CultureInfo.GetCultureInfo(cultureName);
					if (supportedCultures.Contains(culture))
					{
						return culture;
					}
					// A name like "de-DE" (5 or more characters) then tries its neutral language
					// "de".
					if (culture.Name.Length >= 5)
					{
						culture = CultureInfo.GetCultureInfo(culture.TwoLetterISOLanguageName);
						if (supportedCultures.Contains(culture))
						{
							return culture;
						}
					}
				}
				catch { }
				Logger.Info("Culture '{0}' is not supported.", cultureName);
			}

			try
			{
				// Fallback order: the passed name, its language, the current culture, its
				// language, then English.
				culture = CultureInfo.CurrentCulture;
				if (supportedCultures.Contains(culture))
					return culture;

				if (culture.Name.Length >= 5)
				{
					CultureInfo supportedCulture = CultureInfo.GetCultureInfo(culture.TwoLetterISOLanguageName);
					if (supportedCultures.Contains(supportedCulture))
					{
						return supportedCulture;
					}
				}
			}
			catch { }

			Logger.Info("Culture '{0}' is not supported.", CultureInfo.CurrentCulture);
			return DefaultCulture;
		}


		/// <summary>
		/// Merge with current resources a resource dictionary
		/// chosen according to the provided culture.
		/// Any other localization resource dictionaries will be removed.
		/// Resource dictionaries should not contain other resources but localization!
		/// </summary>
		/// <param name="culture">Preffered localization resource dictionary</param>
		/// <returns>true if the resources was successfully added</returns>
		public static bool SetCulture(CultureInfo culture)
		{
			Logger.Info("Set resource dictionary for culture - " + culture.Name);

			// Compile path for resource dictionary file
			String path = String.Format("Localization/Resources.{0}.xaml", culture.Name);

			// Default language resources can be overwrited after (with WiX for example),
			// so we need to keep the link to it.
			var languageDictionary = new System.Windows.ResourceDictionary();
			try
			{
				languageDictionary.Source = new Uri(path, UriKind.Relative);
				// The new dictionary is added before the others are removed, so a language
				// dictionary is always present. If the source is not found, nothing is removed and
				// false is returned.
				System.Windows.Application.Current.Resources.MergedDictionaries.Add(languageDictionary);
				Logger.Info("Load resources from path: " + path);
			}
			catch
			{
				Logger.Info("Resource path not found: " + path);
				return false;
			}

			// Remove all other localization resources (there should be 1 before adding new localization)
			var langResourcesToRemove = System.Windows.Application.Current.Resources.MergedDictionaries
				.Where(dict => dict != languageDictionary)
				.Where(dict => dict.Contains("ResourceDictionaryName"))
				.ToList();

			// ToList above avoids changing the collection while it is being enumerated. Any merged
			// dictionary holding a ResourceDictionaryName key counts as localization and is
			// removed.
			foreach (var dict in langResourcesToRemove)
			{
				System.Windows.Application.Current.Resources.MergedDictionaries.Remove(dict);
			}
			return true;
		}
	}
}
