/*
 * Hashes an ASCII string with MD5 into uppercase hex, returning 15 characters from index 10 by
 * default, or all 32.
 */
using System;
using System.Text;
using System.Security.Cryptography;

public class MD5Provider {
    /// <summary>
    /// 获取某字符串的MD5码
    /// </summary>
    public static string GetMD5(string str, bool subStr=true) {

        // 创建MD5对象
        MD5 md5 = new MD5CryptoServiceProvider();

        // 把这个字符串转成byte[]
        byte[] buffer = Encoding.ASCII.GetBytes(str);

        // 计算MD5
        byte[] result = md5.ComputeHash(buffer);

        // 把返回值 byte[] 转成 string
        string md5_str = BitConverter.ToString(result).Replace("-", string.Empty);

		// The 32-character hex digest is cut to indexes 10 through 24.
		if (subStr) {
			//把截获的MD5码返回给调用者
			return md5_str.Substring(10, 15);
		} else {
			return md5_str;
		}
    }
}
