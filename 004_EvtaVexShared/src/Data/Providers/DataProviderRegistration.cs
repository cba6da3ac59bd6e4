using EvtaVex.Shared.Services.Tmp;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaVex.Shared.Data.Providers
{
    /// <summary>The composition of the data providers, called by the app's start.</summary>
    public static class DataProviderRegistration
    {
        /// <summary>
        /// Registers every I*Data interface once: as its router (local or cloud per call, by
        /// DataProviderMode.UseApi) where a cloud variant exists, else as its local class; plus the
        /// data API client and the draft-cart stores. Needs IStorageService and IConfiguration.
        /// </summary>
        public static IServiceCollection AddDataProviders(this IServiceCollection services)
        {
            services.AddScoped<IDataApiClient, DataApiClient>();

            services.AddRouted<IBarcodeData, LocalBarcodeData, ApiBarcodeData, RoutedBarcodeData>();
            services.AddRouted<IBranchData, LocalBranchData, ApiBranchData, RoutedBranchData>();
            services.AddRouted<ICarrierData, LocalCarrierData, ApiCarrierData, RoutedCarrierData>();
            services.AddRouted<ICustomerData, LocalCustomerData, ApiCustomerData, RoutedCustomerData>();
            services.AddRouted<IDashboardData, LocalDashboardData, ApiDashboardData, RoutedDashboardData>();
            services.AddRouted<IDespatchData, LocalDespatchData, ApiDespatchData, RoutedDespatchData>();
            services.AddRouted<ILoadingData, LocalLoadingData, ApiLoadingData, RoutedLoadingData>();
            services.AddRouted<IOrderData, LocalOrderData, ApiOrderData, RoutedOrderData>();
            services.AddRouted<ISettingsData, LocalSettingsData, ApiSettingsData, RoutedSettingsData>();

            services.AddScoped<IShipmentData, LocalShipmentData>();
            services.AddScoped<IStockData, LocalStockData>();
            services.AddScoped<ITmpLoadingData, LocalTmpLoadingData>();
            services.AddScoped<ITmpLocalStore, LocalTmpStore>();
            services.AddScoped<TmpLoadingStore>();
            return services;
        }

        private static void AddRouted<TService, TLocal, TApi, TRouter>(this IServiceCollection services)
            where TService : class where TLocal : class, TService where TApi : class, TService where TRouter : class, TService
        {
            services.AddScoped<TLocal>();
            services.AddScoped<TApi>();
            services.AddScoped<TService, TRouter>();
        }
    }
}
