using BelmeDex.Common;
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.IO;

namespace BelmeDex.PrintUtils
{
    public static class CommonUtil
    {
        /// <summary>
        /// 将Base64字符串转换成Image对象
        /// </summary>
        /// <param name="base64Img">Base64字符串</param>
        /// <returns></returns>
        public static Bitmap Base64ToImage(string base64Img)
        {
            try
            {
                //实例化一个byte类型数组
                byte[] imgByte = Convert.FromBase64String(base64Img);
                MemoryStream ms = new MemoryStream();
                ms.Write(imgByte, 0, imgByte.Length);  //将数组中的字节写入到内存流当中
                // GDI+ may read from the stream a Bitmap was created from for as long as that Bitmap
                // lives, so a copy that does not need the stream is returned and the stream closed.
                Bitmap bmp;
                using (Bitmap source = new Bitmap(ms))
                {
                    bmp = new Bitmap(source);
                }
                ms.Close();
                return bmp;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
