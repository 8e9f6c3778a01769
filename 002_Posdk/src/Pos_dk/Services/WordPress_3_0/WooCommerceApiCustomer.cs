namespace Pos_dk.Services.WordPress_3_0
{
    using Helper;
    using Models.WordPress;
    using Newtonsoft.Json;
    using Repository;
    using System;
    using System.Collections.Generic;
    using System.Net.Http.Headers;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;

    internal class WooCommerceApiCustomer
    {
        private UpdateData _updateData;
        private GetData _getData;
        private readonly HttpClient _client;
        private readonly HttpClient _clientWordPress;

        public WooCommerceApiCustomer()
        {
            // Encode your API key and secret
            var authToken = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{GlobalInfo.WordPressInfo.WcApiKey}:{GlobalInfo.WordPressInfo.WcApiSecret}"));

            // Initialize HttpClient with default headers
            _client = new HttpClient();
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authToken);
            var authTokenWp = Convert.ToBase64String(Encoding.ASCII.GetBytes($"{GlobalInfo.WordPressInfo.WpUserName}:{GlobalInfo.WordPressInfo.WpApplicationPassword}"));

            // Initialize HttpClient with default headers
            _clientWordPress = new HttpClient();
            _clientWordPress.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authTokenWp);

            _updateData = new UpdateData();
            _getData = new GetData();
        }

        public void StartCustomerWorker()
        {
            _ = Task.Run(new Action(CustomerWorker));
        }

        public async void CustomerWorker()
        {
            if (GlobalInfo.WordPressInfo.PcId == 0)
            {
                return;
            }

            while (true)
            {
                var customers = await this.GetCustomers(0);
                System.Threading.Thread.Sleep(GlobalInfo.WordPressInfo.WpApiRunsInSeconds * 1000);
            }
        }

        // Method to get all customers and their details
        public async Task<List<WP_CustomerModel>> GetCustomers(int minId)
        {
            try
            {
                var response = await _client.GetAsync($"{GlobalInfo.WordPressInfo.WcApiBaseUrl}customers");
                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<List<WP_CustomerModel>>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    Console.WriteLine($"Failed to create product. Response: {responseContent}");
                }

            }
            catch (Exception e)
            {
                GlobalInfo.WriteLog("GetCustomers", "WooCommerceApiCore", e.Message);
            }
            return new List<WP_CustomerModel>();
        }

    }
}
