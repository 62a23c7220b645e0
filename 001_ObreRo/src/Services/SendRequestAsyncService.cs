/*
 * Turns the callback-based DratabexApi request into a single awaited string. The success callback
 * stores the response text, and the error callback stores the error message and drops its title.
 * Whichever callback ran last is returned after the await, or an empty string if neither ran.
 */
using ObreRo.Model.Dratabex.Messages;
using ObreRo.Network;
using System;
using System.Threading.Tasks;

namespace ObreRo.Services
{
    public class SendRequestAsyncService
    {
        public static async Task<string> SendRequestAsync(SendRequestParameters parameters)
        {
            var message = string.Empty;
            await DratabexApi.SendRequestAsync(parameters,
                (string responseMessage) =>
                {
                    try
                    {
                        message = responseMessage;
                    }
                    catch (Exception)
                    {

                    }
                    return Task.CompletedTask;
                }, (string title, string errorMessage) =>
                {
                    message = errorMessage;
                    return Task.CompletedTask;
                });
            return message;
        }
    }
}
