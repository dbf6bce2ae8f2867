/*
 * Calls the program's card methods by name over JSON-RPC and checks the success flag, message and
 * values of each Result. Each test reads the card back with ReadFromCard to see what a write or
 * disable left on it, and its using declaration stops that test's program when the test ends.
 */
using System.Threading.Tasks;
using Xunit;
using Result = Program.EvsaRel.Result;

/// <summary>
/// Card jobs through the encoder's stand-in. Each test starts its own program, so its card starts
/// blank and card numbers count from 00000001.
/// </summary>
public class CardTests
{
    /// <summary>
    /// Sends sec as the only argument: the tests use the default 15, and pass 16 to get the
    /// device's address error.
    /// </summary>
    private static Task<Result> ReadFromCard(RunningProgram program, int sec = 15) =>
        program.Rpc.InvokeAsync<Result>("ReadFromCard", sec);

    private static Task<Result> WriteToCard(RunningProgram program, params string[] rooms) =>
        program.Rpc.InvokeAsync<Result>("WriteToCard", rooms, 0, "2612151200");

    [Fact]
    public async Task TestBuzzesTheEncoder()
    {
        using var program = new RunningProgram();
        Assert.Equal("Success", await program.Rpc.InvokeAsync<string>("Test"));
    }

    [Fact]
    public async Task WriteToCardWritesWhatReadFromCardReadsBack()
    {
        using var program = new RunningProgram();
        Result written = await WriteToCard(program, "101", "2305");
        Assert.True(written.success);
        Assert.Equal("Card NO.: 00000001", written.values);

        Result read = await ReadFromCard(program);
        Assert.True(read.success);
        Assert.StartsWith("Data:C42612151200", read.values);
        // The rooms field is the room count followed by each code left-padded with zeros to six
        // characters, so 2, 000101 and 002305 give 2000101002305.
        Assert.EndsWith(", Card NO.: 00000001, Rooms: 2000101002305", read.values);
    }

    [Fact]
    public async Task WriteToCardCutsOrPadsEachRoomCodeToSixCharacters()
    {
        using var program = new RunningProgram();
        await WriteToCard(program, "12", "1234567");
        // A short code is padded at the front (12 becomes 000012), and a long one keeps its last
        // six characters (1234567 becomes 234567).
        Assert.EndsWith("Rooms: 2000012234567", (await ReadFromCard(program)).values);
    }

    [Fact]
    public async Task WriteToCardRefusesAnEmptyRoomListOrMoreThanNineRoomsBeforeTheDevice()
    {
        using var program = new RunningProgram();
        Result written = await WriteToCard(program);
        Assert.False(written.success);
        Assert.Equal("Room input error!", written.message);
        Result tenRooms = await WriteToCard(program, "1", "2", "3", "4", "5", "6", "7", "8", "9", "10");
        Assert.Equal("Room input error!", tenRooms.message);
        // The card still reads as blank, so neither refused write reached it.
        Assert.EndsWith("Blank Card.Error Code: 52", (await ReadFromCard(program)).message);
    }

    [Fact]
    public async Task IsulatSaCardReturnsTheBareCardNumber()
    {
        using var program = new RunningProgram();
        // With an empty room list IsulatSaCard returns the string failed instead of a Result, and
        // the next, successful call still gets card number 00000001.
        Assert.Equal("failed", await program.Rpc.InvokeAsync<string>("IsulatSaCard", new string[0], 1, "2612151200"));
        string[] rooms = { "101" };
        Assert.Equal("00000001", await program.Rpc.InvokeAsync<string>("IsulatSaCard", rooms, 1, "2612151200"));
        Result read = await ReadFromCard(program);
        // Passing 1 where WriteToCard passes 0 makes the data start with C5 instead of C4.
        Assert.StartsWith("Data:C5", read.values);
        Assert.EndsWith("Rooms: 1000101", read.values);

        // A trailing 16 makes the same call fail, as sec 16 does for ReadFromCard below.
        Assert.Equal("failed", await program.Rpc.InvokeAsync<string>("IsulatSaCard", rooms, 1, "2612151200", 16));
    }

    [Fact]
    public async Task ReadFromCardReportsTheDevicesErrors()
    {
        using var program = new RunningProgram();
        Result blank = await ReadFromCard(program);
        Assert.False(blank.success);
        Assert.EndsWith("Blank Card.Error Code: 52", blank.message);
        Assert.EndsWith("Address wrong.Error Code: 5", (await ReadFromCard(program, 16)).message);
    }

    [Fact]
    public async Task DisableCardBlanksTheCard()
    {
        using var program = new RunningProgram();
        await WriteToCard(program, "101");
        Result disabled = await program.Rpc.InvokeAsync<Result>("DisableCard");
        Assert.True(disabled.success);
        Assert.Equal("Card Disabled!", disabled.message);
        // Disabling takes the next card number, 00000002, and the read-back shows zeroed data
        // under that number with no rooms.
        Assert.Equal("Card No: 00000002", disabled.values);
        Assert.Equal("Data:000000000000000000000000000000, Card NO.: 00000002, Rooms: 0", (await ReadFromCard(program)).values);
    }
}
