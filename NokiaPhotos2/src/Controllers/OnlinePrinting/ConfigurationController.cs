/*
 * Holds the list of print service providers and the provider and country the user chose. Adding a
 * provider saves it to the registry. Selecting one reloads its stored settings, and only after
 * that can GetServerImageOptions return image options.
 */
using System;
using System.Collections;

namespace Nokia.NokiaPhotos.Controllers.OnlinePrinting
{
    internal class ConfigurationController
    {
        private ArrayList serviceProviders;
        private ServiceProvider selectedProvider;
        private Country selectedCountry;

        public ConfigurationController()
        {
            serviceProviders = new ArrayList();
            selectedProvider = null;
        }

        public ArrayList ServiceProviders
        {
            get
            {
                return serviceProviders;
            }
        } 

        
        public void AddServiceProvider(ServiceProvider service)
        {
            serviceProviders.Add(service);
            service.WriteToRegistry();
        }

        public ServiceProvider SelectedProvider
        {
            get
            {
                return selectedProvider;
            }
        }

        public Country SelectedCountry
        {
            get
            {
                return selectedCountry;
            }
        }

        public ServerImageOptions GetServerImageOptions()
        {
            if (selectedProvider != null)
            {
                return selectedProvider.ImageOptions;
            }
            else
            {
                // Callers must call SelectServiceProvider first; until then selectedProvider stays
                // null and this throws.
                throw new Exception("No service provider selected.");
            }
        }

        public void SelectServiceProvider(ServiceProvider NewProvider, Country NewCountry)
        {
            selectedProvider = NewProvider;
            // ReadFromRegistry runs on the new provider with its own ServiceId, so NewProvider
            // must not be null; the country is stored only after that call returns.
            selectedProvider.ReadFromRegistry(NewProvider.ServiceId);
            selectedCountry = NewCountry;
        }

    }
}
