/*
 * Static helpers: GetIP scans the machine's network interfaces for an IPv4 address, and CheckFile
 * reports whether a path names an existing file.
 */
using UnityEngine;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.IO;

public class Tool
{
    public Tool()
    {

    }

    public static string GetIP()
    {
        string temp = string.Empty;

        NetworkInterface[] fNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();              
        foreach (NetworkInterface adapter in fNetworkInterfaces)
        {    
            if (adapter.Supports(NetworkInterfaceComponent.IPv4))  
            {
                UnicastIPAddressInformationCollection uniCast = adapter.GetIPProperties().UnicastAddresses;
 
                if (uniCast.Count > 0)
                { 
                    // Every matching address overwrites temp, so the result is the last IPv4
                    // address of the last IPv4-capable interface, which may be a loopback address;
                    // when none is found it is an empty string.
                    foreach (UnicastIPAddressInformation uni in uniCast)
                    {
                        if (uni.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            temp = uni.Address.ToString();
                        }
                    }
                }
            }
        }
       
        return temp;
    }

    public static bool CheckFile(string filePath)
    {
        FileInfo fileInfo = new FileInfo(filePath);
        // FileInfo.Exists is false for a directory.
        return fileInfo.Exists;
    }
}
