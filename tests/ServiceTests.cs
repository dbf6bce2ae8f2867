/*
 * Starts the program for each test and checks two service calls against values that the test
 * process reads for itself.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Xunit;

public class ServiceTests
{
    [Fact]
    public async Task GetCurrentDateTimeReturnsTodaysLongDate()
    {
        using var program = new RunningProgram();
        string date = await program.Rpc.InvokeAsync<string>("GetCurrentDateTime");
        Assert.Equal(DateTime.Now.ToLongDateString(), date);
    }

    [Fact]
    public async Task GetMacAddressReturnsAnInterfacesPhysicalAddress()
    {
        using var program = new RunningProgram();
        string mac = await program.Rpc.InvokeAsync<string>("GetMacAddress");
        Assert.True(mac.Length >= 12, mac);
        // The string must equal some interface's PhysicalAddress.ToString(), which has no
        // separators, so a six-byte address gives 12 characters.
        Assert.Contains(mac, NetworkInterface.GetAllNetworkInterfaces().Select(nic => nic.GetPhysicalAddress().ToString()));
    }
}
