/*
 * Reads WooCommerce customers page by page on a background loop. StartCustomerWorker starts
 * CustomerWorker on the thread pool. That loop runs when a PcId is configured and fetches the full
 * customer list every WpApiRunsInSeconds seconds. GetCustomers walks the pages until the API
 * returns an empty one.
 */
namespace Pos_dk.Services.WordPress_3_0
{
    using Helper;
    using Models.WordPress;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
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
        /// <summary>
        /// Sends requests with the WooCommerce key-and-secret Basic auth header; the customers
        /// endpoint is read through it.
        /// </summary>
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
            // CustomerWorker is async void, so the task from Task.Run completes at its first await
            // rather than when the loop ends. The task is discarded here.
            _ = Task.Run(new Action(CustomerWorker));
        }

        public async void CustomerWorker()
        {
            // Only a PcId of 0 stops the loop; the machine's own ComputerId is not compared here.
            if (GlobalInfo.WordPressInfo.PcId == 0)
            {
                return;
            }

            while (true)
            {
                var customers = await this.GetCustomers(0);
                // Blocks a pool thread between rounds; for example, 60 seconds becomes a 60000 ms
                // sleep.
                System.Threading.Thread.Sleep(GlobalInfo.WordPressInfo.WpApiRunsInSeconds * 1000);
            }
        }

        // Method to get all customers and their details
        public async Task<List<WP_CustomerModel>> GetCustomers(int minId)
        {
            try
            {
                var customers = new List<WP_CustomerModel>();
                // Pages are numbered from 1, and the loop ends at the first page that returns an
                // empty array.
                var page = 1;
                while (true)
                {
                    var response = await _client.GetAsync($"{GlobalInfo.WordPressInfo.WcApiBaseUrl}customers?page={page}");
                    if (response.IsSuccessStatusCode)
                    {
                        var items = JArray.Parse(await response.Content.ReadAsStringAsync());
                        if (items.Count == 0)
                        {
                            return customers;
                        }
                        foreach (var item in items)
                        {
                            // A customer without an id casts to null, so the comparison is false
                            // and that customer is skipped. With minId 0, every customer with an
                            // id is kept.
                            if ((int?)item["id"] >= minId)
                            {
                                customers.Add(item.ToObject<WP_CustomerModel>());
                            }
                        }
                        page++;
                    }
                    else
                    {
                        // A failed page ends the loop, and the method then returns a new empty
                        // list instead of the customers collected so far. An exception has the
                        // same result.
                        var responseContent = await response.Content.ReadAsStringAsync();
                        Console.WriteLine($"Failed to create product. Response: {responseContent}");
                        break;
                    }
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
