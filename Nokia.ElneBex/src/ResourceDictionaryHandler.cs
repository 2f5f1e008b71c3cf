/*
 * Merges a resource dictionary into a collection only when no dictionary with the same Source is
 * already there. Calling it repeatedly with one Uri adds it once.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Nokia.ElneBex
{
    public class ResourceDictionaryHandler
    {
        private ResourceDictionaryHandler()
        { }

        public static void LoadDictionary(Uri uri, Collection<ResourceDictionary> mergedDictionaries)
        {
            foreach (ResourceDictionary dictionary in mergedDictionaries)
            {
                // Uri equality compares values, so a separately built Uri with the same address
                // still counts as a match.
                if (dictionary.Source == uri)
                {
                    return;
                }
            }

            ResourceDictionary newDictionary = new ResourceDictionary();
            newDictionary.Source = uri;
            mergedDictionaries.Add(newDictionary);
        }
    }
}
