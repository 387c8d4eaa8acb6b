/*
 * Builds a token as the Base64 of the current UTC time's 8-byte binary form followed by a new
 * GUID's 16 bytes, 32 characters in all.
 */
using System;
using System.Linq;
using System.Text;

public class TokenHelper
{
        
    private static string getToken()
    {
        var time = BitConverter.GetBytes(DateTime.UtcNow.ToBinary());
            var key = Guid.NewGuid().ToByteArray();
            var token = Convert.ToBase64String(time.Concat(key).ToArray());
            return token;
        }
        
    }
