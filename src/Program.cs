/*
 * Runs a console process that serves card-encoder operations over RPC, with Main handing one
 * EvsaRel instance to CsharpRpcServer. The card methods build text buffers padded with '0' to 100
 * characters, encode them as gb2312 bytes and pass them to the native bw893 write or read call.
 * They then turn the returned code into a Result, or into a bare string for IsulatSaCard.
 * ShowWrInfo turns device codes into readable messages, and progress and diagnostics are written
 * to standard error.
 */
using FlutterCsharpRpc;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

public class Program
{
    /// <summary>
    /// The process stays alive for as long as the RPC server task runs. Requests are dispatched to
    /// the public methods of EvsaRel.
    /// </summary>
    private static async Task Main(string[] args)
    {
        // The card methods encode their buffers as gb2312, which .NET serves through this provider.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // Start the RPC server to handle requests
        await CsharpRpcServer.StartAsync(new EvsaRel());
    }

    /// <summary>
    /// Holds the RPC-facing operations. The native entry points are declared static, so every
    /// instance shares the same DLL bindings.
    /// </summary>
    public class EvsaRel
    {
        //声明要引入的DLL文件和其中的方法，注意在引入方法声明前一定要声明public或private

        [DllImport("bwusbapi.dll", CharSet = CharSet.Auto)]
        public static extern int dev_openbuzz(int cardType);

        /// <summary>
        /// F_Sec is the sec argument of the callers, passed through unchanged. CRDINFO and Rooms
        /// are the caller's byte arrays, so any bytes the DLL writes into them are visible to the
        /// caller after the call.
        /// </summary>
        [DllImport("bwusbapi.dll")]
        private static extern int bw893_wrkey(int F_Sec, byte[] CRDINFO, byte[] Rooms);

        /// <summary>
        /// Takes the same arguments as bw893_wrkey. ReadFromCard passes zero-filled buffers and
        /// parses what is left in them after a zero return code.
        /// </summary>
        [DllImport("bwusbapi.dll")]
        private static extern int bw893_rdkey(int F_Sec, byte[] CRDINFO, byte[] Rooms);

        /// <summary>
        /// Get system's date. (Test if service is up and running)
        /// </summary>
        /// <returns>
        /// Date string
        /// </returns>
        public string GetCurrentDateTime()
        {
            // Logging goes to standard error.
            Console.Error.WriteLine("Received 'GetCurrentDateTime' request");
            // The long date pattern comes from the current culture, so the wording varies by
            // machine.
            return DateTime.Now.ToLongDateString();
        }

        /// <summary>
        /// Get System's MAC Address (cable or wireless nic)
        /// </summary>
        /// <returns>
        /// System's MAC addrees as string
        /// </returns>
        public string GetMacAddress()
        {
            // Set default return value to empty string
            string macAddress = string.Empty;

            // Pick the MAC address of the fastest NIC that has a valid physical address.
            long maxSpeed = -1;

            // Speed is compared with a strict greater-than, so on a tie the first interface found
            // keeps its place. With links of 100 Mb/s and 1 Gb/s, the 1 Gb/s address wins. An
            // interface reporting speed 0 still beats the starting value of -1.
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                Console.Error.WriteLine("Found MAC Address: " + nic.GetPhysicalAddress()?.ToString() + ", TYPE: " + nic.NetworkInterfaceType);
                Console.Error.WriteLine("IP ADDRESS: " + nic.GetIPv4Statistics()?.ToString());
                // The host lookup is repeated for every interface and does not depend on nic. Only
                // the second address in the list is logged, and an empty string is logged when
                // there is just one address.
                IPAddress[] addressList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
                string ipaddress = addressList.Length > 1 ? addressList[1].ToString() : string.Empty;
                Console.Error.WriteLine("HOSTNAME: " + Dns.GetHostName());
                Console.Error.WriteLine("IP ADDRESS: " + ipaddress);
                string tempMac = nic.GetPhysicalAddress().ToString();
                // The string must be at least 12 characters (six bytes as hex), which drops empty
                // addresses such as those of loopback adapters.
                if (nic.Speed > maxSpeed && !String.IsNullOrEmpty(tempMac) && tempMac.Length >= 12)
                {
                    Console.Error.WriteLine("New Max Speed = " + nic.Speed + ", MAC: " + tempMac);
                    maxSpeed = nic.Speed;
                    macAddress = tempMac;
                }
            }
            // Stays empty when no interface qualifies.
            return macAddress;
        }

        /// <summary>
        /// Calls dev_openbuzz with 0x1E and returns its code as text through ShowWrInfo, so a zero
        /// code gives "Success".
        /// </summary>
        public string Test()
        {
            return ShowWrInfo(dev_openbuzz(0x1E));
        }
        /// <summary>
        /// Builds the same card and room buffers as WriteToCard but returns the card number as a
        /// bare string, or "failed" on a room list that WriteToCard refuses or on any nonzero
        /// device code.
        /// </summary>
        public static string IsulatSaCard(List<string> RoomCodes, int cardType, String CheckOut, int sec = 15)
        {
            // Any cardType other than 0 selects "C5".
            string cardinfo = "";
            if (cardType == 0) // Suberb
                cardinfo = "C4";
            else
                cardinfo = "C5";


            string RoomNoInfo = "";

            // The count is taken before the loop so that it can be checked against the one-to-nine
            // range below.
            int roomCount = RoomCodes.Count;

            foreach (String RoomCode in RoomCodes)
            {
                // Left-pads each code with zeros and keeps its last six characters, so "101"
                // becomes "000101" and "1234567" becomes "234567".
                RoomNoInfo += RightStr("000000" + RoomCode, 6);
            }

            // The card keeps the room count in its first character, so one to nine rooms are taken.
            if (roomCount < 1 || roomCount > 9)
            {
                Console.Error.WriteLine("Room input error");
                return "failed";
            }
            // The count goes in front of the room codes. Two rooms "101" and "2305" give
            // "2000101002305".
            RoomNoInfo = roomCount.ToString() + RoomNoInfo;

            // Logs the room string, count included, before the device is called.
            Console.Error.WriteLine("RoomCodes: " + RoomNoInfo);
            string PreCardNo = "0000";
            // The current hour and minute, so at 14:07 this is "1407".
            string ContiCardNo = DateTime.Now.ToString("HHmm");

            // The layout is type tag, CheckOut as given, "0000", HHmm, then a twelve-digit
            // timestamp down to the second. The position of later fields therefore shifts with the
            // length of CheckOut.
            cardinfo = cardinfo + CheckOut + PreCardNo + ContiCardNo + DateTime.Now.ToString("yyMMddHHmmss");
            Console.Error.WriteLine(cardinfo);
            // Pads with '0' to 100 characters. A longer string is left as it is, so the buffer can
            // exceed 100.
            for (int i = cardinfo.Length; i < 100; i++)
                cardinfo += "0";
            for (int i = RoomNoInfo.Length; i < 100; i++)
                RoomNoInfo += "0";

            // For ASCII digits and letters each character becomes one byte, so the padded strings
            // give 100-byte buffers.
            Encoding encoding = Encoding.GetEncoding("gb2312");

            byte[] crd = encoding.GetBytes(cardinfo);
            byte[] rooms = encoding.GetBytes(RoomNoInfo);
            // Nothing is written when roomCount is outside range, because the check above returns
            // first.
            int val = bw893_wrkey(sec, crd, rooms);
            Console.Error.WriteLine("Invoke bw893wrkey" + val.ToString());
            if (val == 0)
            {
                string crd8 = "";
                for (int i = 0; i < 8; i++)
                {
                    // Each byte becomes the char with the same code. The result is taken from crd
                    // after the call, so it holds whatever the DLL left in those first eight
                    // bytes.
                    crd8 += Convert.ToChar(crd[i]);
                }
                return crd8;
            }
            return "failed";
        }
        /// <summary>
        /// Each room code is cut or left-padded to six characters. An empty list returns an error
        /// result before the device is touched, and so does a list of more than nine rooms, whose
        /// count would not fit the one character that ReadFromCard reads it from.
        /// </summary>
        public static Result WriteToCard(List<string> RoomCodes, int cardType, String CheckOut, int sec = 15)
        {
            // Builds the same card buffer as IsulatSaCard: "C4" for type 0, "C5" otherwise.
            string cardinfo = "";
            if (cardType == 0) // Suberb
                cardinfo = "C4";
            else
                cardinfo = "C5";


            string RoomNoInfo = "";

            int roomCount = RoomCodes.Count;

            foreach (String RoomCode in RoomCodes)
            {
                // The same six-character room field as in IsulatSaCard. For example, "2305" gives
                // "002305".
                RoomNoInfo += RightStr("000000" + RoomCode, 6);
            }

            // The rooms are concatenated before this check, so an out-of-range list costs only the
            // string building and never reaches the DLL.
            if (roomCount < 1 || roomCount > 9)
            {
                return new Result
                {
                    message = "Room input error!",
                    success = false,
                    values = ""
                };
            }

            // The one-digit count goes in front of the room fields, so three rooms give a string
            // of 19 characters.
            RoomNoInfo = roomCount.ToString() + RoomNoInfo;

            string PreCardNo = "0000";
            // Hour and minute of the current time. The timestamp below reads the clock again, so
            // the two readings can fall in different minutes.
            string ContiCardNo = DateTime.Now.ToString("HHmm");

            cardinfo = cardinfo + CheckOut + PreCardNo + ContiCardNo + DateTime.Now.ToString("yyMMddHHmmss");

            // Both buffers are filled to 100 characters with '0' before encoding.
            for (int i = cardinfo.Length; i < 100; i++)
                cardinfo += "0";
            for (int i = RoomNoInfo.Length; i < 100; i++)
                RoomNoInfo += "0";

            Encoding encoding = Encoding.GetEncoding("gb2312");
            byte[] crd = encoding.GetBytes(cardinfo);
            byte[] rooms = encoding.GetBytes(RoomNoInfo);
            // The sec argument is passed straight to the DLL, with a default of 15.
            int val = bw893_wrkey(sec, crd, rooms);
            // 如果返回值为0表示写卡成功，此时，*cardinfo中存放的就是刚写入卡的卡号。
            if (val == 0)
            {
                string crd8 = "";
                for (int i = 0; i < 8; i++)
                {
                    // The card number is the first eight bytes of crd after the call.
                    crd8 += Convert.ToChar(crd[i]);
                }
                return new Result
                {
                    message = "Write Success!",
                    success = true,
                    values = "Card NO.: " + crd8
                };
            }
            // 返回非0值表示出错
            else
            {
                // On failure, values holds the card string as padded before encoding, not any
                // bytes returned by the DLL.
                return new Result
                {
                    message = "Failure,please try again.: " + ShowWrInfo(val),
                    success = false,
                    values = cardinfo
                };
            }
        }
        /// <summary>
        /// Reads a card into two zero-filled 100-byte buffers. On a zero code, the first 38 bytes
        /// of the card buffer are split into 30 data characters and an 8-character card number. The
        /// room buffer is read from its leading count digit.
        /// </summary>
        public static Result ReadFromCard(int sec = 15)
        {
            string cardinfo = "";
            string rooms = "";
            // Fills both buffers with '0' so that the DLL gets 100 bytes each to write into.
            for (int i = cardinfo.Length; i < 100; i++)
                cardinfo += "0";
            for (int i = rooms.Length; i < 100; i++)
                rooms += "0";
            Encoding encoding = Encoding.GetEncoding("gb2312");
            byte[] crd = encoding.GetBytes(cardinfo);
            byte[] rms = encoding.GetBytes(rooms);
            int val = bw893_rdkey(sec, crd, rms);
            // 如果返回值为0表示读卡成功，此时，*cardinfo中存放的就是卡中的数据和卡号。
            if (val == 0)
            {
                string crdinfo = "";
                int i;
                // Copies 38 bytes, which is what the two Substring calls below read: 0 to 29 and
                // 30 to 37.
                for (i = 0; i < 38; i++)
                {
                    crdinfo += Convert.ToChar(crd[i]);
                }
                // byte检出数量存储在rms[0]
                int roomCount = 0;
                try
                {
                    // If the first byte is not a digit, the parse throws, the empty catch keeps
                    // roomCount at 0, and only that first character is copied below.
                    roomCount = int.Parse(Convert.ToChar(rms[0]).ToString());
                }
                catch { }
                rooms = "";
                // Copies the count digit plus six characters per room. A count of 2 copies 13
                // characters, such as "2000101002305", and the largest count, 9, reads 55 of the
                // 100 bytes.
                for (i = 0; i < roomCount * 6 + 1; i++)
                {
                    rooms += Convert.ToChar(rms[i]);
                }

                return new Result
                {
                    message = "Read Success!",
                    success = true,
                    values = "Data:" + crdinfo.Substring(0, 30) + ", Card NO.: " + crdinfo.Substring(30, 8) + ", Rooms: " + rooms
                };
            }
            // 返回非0值表示出错
            return new Result
            {
                message = "Failure,please try again.: " + ShowWrInfo(val),
                success = false,
                values = cardinfo
            };

        }
        /// <summary>
        /// Writes a card buffer and a room buffer that are both all '0' characters, with sec fixed
        /// at 15. It reports the first eight bytes of the card buffer after the call.
        /// </summary>
        public static Result DisableCard()
        {
            int sec = 15;
            string cardinfo = "";
            string blank = "";
            for (int i = cardinfo.Length; i < 100; i++)
                cardinfo += "0";
            for (int i = blank.Length; i < 100; i++)
                blank += "0";
            Encoding encoding = Encoding.GetEncoding("gb2312");
            byte[] crd = encoding.GetBytes(cardinfo);
            byte[] rms = encoding.GetBytes(blank);

            // Uses the write call with blank buffers rather than a separate disable entry point.
            int val = bw893_wrkey(sec, crd, rms);

            if (val == 0)
            {
                string crdinfo = "";
                for (int i = 0; i < 8; i++)
                {
                    crdinfo += Convert.ToChar(crd[i]);
                }

                return new Result
                {
                    message = "Card Disabled!",
                    success = true,
                    values = "Card No: " + crdinfo
                };
            }
            // The error text here carries the raw code instead of going through ShowWrInfo.
            return new Result
            {
                message = "Failure,please try again. Error Code: " + val.ToString(),
                success = false,
                values = ""
            };
        }

        /// <summary>
        /// Returns the last n characters, or the whole string if it is shorter than n. For example,
        /// RightStr("000000101", 6) gives "000101". Callers always prefix six zeros, so their
        /// results are exactly six characters long.
        /// </summary>
        private static string RightStr(string InStr, int n)
        {
            int strLen = InStr.Length;
            if (strLen < n)
            {
                return InStr;
            }
            else
            {
                return InStr.Substring(strLen - n, n);
            }
        }

        /// <summary>
        /// Maps a device return code to a message. Zero gives "Success" with no code attached,
        /// known codes give their text with the code appended with no space before it, and any
        /// other value falls to "Other Error.". Codes 232 and 250 give the same text.
        /// </summary>
        private static string ShowWrInfo(Int32 Bak)
        {
            String sbak = "";
            switch (Bak)
            {
                case 0:
                    sbak = "Success";
                    break;
                case 1:
                    sbak = "Failure,please try again." + "Error Code: " + Bak.ToString();
                    break;
                case 2:
                    sbak = "Card type error, please check." + "Error Code: " + Bak.ToString();
                    break;
                case 3:
                    sbak = "No cards,please correct place cards." + "Error Code: " + Bak.ToString();
                    break;
                case 4:
                    sbak = "Communications overtime,check cables and equipment." + "Error Code: " + Bak.ToString();
                    break;
                case 5:
                    sbak = "Address wrong." + "Error Code: " + Bak.ToString();
                    break;
                case 6:
                    sbak = "Length wrong." + "Error Code: " + Bak.ToString();
                    break;
                case 7:
                    sbak = "Data format error,please try again." + "Error Code: " + Bak.ToString();
                    break;
                case 8:
                    sbak = "Certification cards wrong,please use carefully." + "Error Code: " + Bak.ToString();
                    break;
                case 9:
                    sbak = "Cards have been damaged or the system does not support it." + "Error Code: " + Bak.ToString();
                    break;
                case 10:
                    sbak = "Data checksum error,please try again." + "Error Code: " + Bak.ToString();
                    break;
                case 11:
                    sbak = "Hotel cipher incorrect,please use carefully." + "Error Code: " + Bak.ToString();
                    break;
                case 12:
                    sbak = "USB device parameters was wrong, the need to install equipment and drive." + "Error Code: " + Bak.ToString();
                    break;
                case 13:
                    sbak = "USB device parameters wrong." + "Error Code: " + Bak.ToString();
                    break;
                case 14:
                    sbak = "Open USB devices wrong." + "Error Code: " + Bak.ToString();
                    break;
                case 40:
                    sbak = "Not Disabled Card,Can not to Write." + "Error Code: " + Bak.ToString();
                    break;
                case 41:
                    sbak = "Disabled Card." + "Error Code: " + Bak.ToString();
                    break;
                case 51:
                    sbak = "Not blank Card." + "Error Code: " + Bak.ToString();
                    break;
                case 52:
                    sbak = "Blank Card." + "Error Code: " + Bak.ToString();
                    break;
                case 55:
                    sbak = "No registration document." + "Error Code: " + Bak.ToString();
                    break;
                case 56:
                    sbak = "Registration information error." + "Error Code: " + Bak.ToString();
                    break;
                case 57:
                    sbak = "AVG Anti-Spyware." + "Error Code: " + Bak.ToString();
                    break;
                case 255:
                    sbak = "No card or password verification wrong." + "Error Code: " + Bak.ToString();
                    break;
                case 254:
                    sbak = "CRC wrong." + "Error Code: " + Bak.ToString();
                    break;
                case 253:
                    sbak = "Value overflow error." + "Error Code: " + Bak.ToString();
                    break;
                case 252:
                    sbak = "Certification failure." + "Error Code: " + Bak.ToString();
                    break;
                case 251:
                    sbak = "Parity wrong." + "Error Code: " + Bak.ToString();
                    break;
                case 250:
                    sbak = "Communications module failure." + "Error Code: " + Bak.ToString();
                    break;
                case 248:
                    sbak = "Serial numbers wrong." + "Error Code: " + Bak.ToString();
                    break;
                case 247:
                    sbak = "Loading the wrong password." + "Error Code:" + Bak.ToString();
                    break;
                case 246:
                    sbak = "No password verification." + "Error Code: " + Bak.ToString();
                    break;
                case 245:
                    sbak = "Receiving the data bits error." + "Error Code: " + Bak.ToString();
                    break;
                case 244:
                    sbak = "Receiving the data byte error." + "Error Code: " + Bak.ToString();
                    break;
                case 242:
                    sbak = "Transfer orders wrong." + "Error Code: " + Bak.ToString();
                    break;
                case 241:
                    sbak = "Write card failure." + "Error Code: " + Bak.ToString();
                    break;
                case 240:
                    sbak = "Failure to increase operating." + "Error Code: " + Bak.ToString();
                    break;
                case 239:
                    sbak = "Failure to reduce operating." + "Error Code: " + Bak.ToString();
                    break;
                case 238:
                    sbak = "Readers failure." + "Error Code: " + Bak.ToString();
                    break;
                case 237:
                    sbak = "Module FIFO overflow." + "Error Code: " + Bak.ToString();
                    break;
                case 235:
                    sbak = "Data frames wrong." + "Error Code: " + Bak.ToString();
                    break;
                case 232:
                    sbak = "Communications module failure." + "Error Code: " + Bak.ToString();
                    break;
                case 231:
                    sbak = "Initialization module wrong." + "Error Code: " + Bak.ToString();
                    break;
                case 230:
                    sbak = "Module interface errors." + "Error Code: " + Bak.ToString();
                    break;
                default:
                    sbak = "Other Error." + "Error Code: " + Bak.ToString();
                    break;
            }
            return sbak;
        }
        /// <summary>
        /// Returned by the card methods. The success flag mirrors whether the device code was zero
        /// or whether the input was accepted, message is the readable text, and values holds the
        /// card number, the read data, or the buffer string on failure.
        /// </summary>
        public class Result
        {
            public bool success { get; set; }
            public string message { get; set; }
            public string values { get; set; }
        }
    }

}
