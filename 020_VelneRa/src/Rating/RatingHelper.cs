/*
 * Builds the links to the rating web service for an entry and opens the right one. An entry not
 * yet rated gets the rating page, and any other entry gets its comments page. Both URL builders
 * add the entry name and a lang query parameter to a fixed base, then escape the whole string.
 */
using System;
using VelneRa.Enums;
using VelneRa.Helpers;
using VelneRa.Interfaces;
using VelneRa.Models;
using VelneRa.Models.TaskTriggerHelper.Interfaces;


namespace VelneRa.Rating
{
    public class RatingHelper
    {
        public const string UrlForAutostartShowUserComments = "http://autostarts.example/view/";
        public const string UrlForAutostartRate = "http://autostarts.example/comment/";

        /// <summary>
        /// An empty or null name gives "", while lang is used as given. For example, lang "en" and
        /// name "My App" give the view URL ending in "My%20App?lang=en".
        /// </summary>
        public static string GetUrlForAutostartShowUserComments(string lang, string entryName)
        {
            if (!string.IsNullOrEmpty(entryName))
            {
                return Uri.EscapeUriString(UrlForAutostartShowUserComments  + entryName + "?lang=" + lang);
            }
            else
            {
                return "";
            }
        }

        public static string GetUrlForAutostartRate(string lang,string entryName)
        {
            if (!string.IsNullOrEmpty(entryName))
            {
                return Uri.EscapeUriString(UrlForAutostartRate + entryName + "?lang=" + lang);
            }
            else
            {
                return "";
            }
        }


        public static void LoadRatingUrl(string langString, IAutostartEntry entry)
        {
            if (entry != null)
            {
                // -2 is the default of AutostartEntryBase.UserRating. Both -2 and -1 are handled
                // here as having no rating yet.
                if (entry.UserRating == -2 || entry.UserRating == -1)
                {
                    InternetTools.OpenUrl(RatingHelper.GetUrlForAutostartRate(langString, entry.Name));
                }
                else
                {
                    InternetTools.OpenUrl(RatingHelper.GetUrlForAutostartShowUserComments(langString, entry.Name));
                }
               
            }
        }

    }
}
