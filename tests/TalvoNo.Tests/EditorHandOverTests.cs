/*
 * Checks that a message sent by ProcessEventTransmitter on a channel reaches the DataReceived
 * event that ProcessCommunicationData.Serve raises for that channel. The sender runs in a second
 * AppDomain, which gets the channel name as domain data and reads it back in the static
 * SendShowData callback; that domain is unloaded whatever happens.
 */
using System;
using TalvoNo.Utility;
using Xunit;

namespace TalvoNo.Tests
{
    public class EditorHandOverTests
    {
        [Fact]
        public void ShowDataSentThroughTheTransmitterReachesTheServedData()
        {
            // A new Guid for each run gives a channel name that no other run or test uses.
            string channelName = "TalvoNoTest" + Guid.NewGuid().ToString("N");
            string received = null;
            ProcessCommunicationData.Serve(channelName).DataReceived += (sender, e) => received = e.Message;

            // Under Mono both IPC sides of one AppDomain share its channel, so the second editor's
            // side runs in an AppDomain of its own.
            AppDomain secondEditor = AppDomain.CreateDomain("second editor", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // DoCallBack takes a parameterless delegate, so the channel name has to travel as
                // domain data.
                secondEditor.SetData("channelName", channelName);
                secondEditor.DoCallBack(SendShowData);
            }
            finally
            {
                AppDomain.Unload(secondEditor);
            }

            Assert.Equal(ProcessMessage.ShowData.ToString(), received);
        }

        private static void SendShowData()
        {
            using (ProcessEventTransmitter transmitter = new ProcessEventTransmitter((string)AppDomain.CurrentDomain.GetData("channelName")))
            {
                transmitter.SendMessage(ProcessMessage.ShowData.ToString());
            }
        }
    }
}
