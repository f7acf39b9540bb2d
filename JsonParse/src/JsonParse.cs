using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using System.Threading;
using System.IO;

namespace JsonParse
{
    public class JsonParse<T>
    {
        private static MemoryStream fileStream = new MemoryStream();
        private static StreamWriter outerstr = new StreamWriter(fileStream, new UTF8Encoding(false), 100000000);
        private static StreamReader inerstr = new StreamReader(fileStream, Encoding.UTF8, true, 100000000);
        private static int streamPosition = 0;
        private static int errorCount = 0;

        private static AutoResetEvent jsonEvent = new AutoResetEvent(true);

        public void JsonPush(string cmd)
        {
            Console.WriteLine(cmd);

            jsonEvent.WaitOne();
            #region 写入文件
            fileStream.Position = fileStream.Length;
            outerstr.Write(cmd);
            outerstr.Flush();
            #endregion
            jsonEvent.Set();
        }

        public IList<T> JsonPop()
        {
            jsonEvent.WaitOne();

            #region 解析流文件获取数据
            IList<T> dataList = new List<T>();
            fileStream.Position = streamPosition;
            inerstr = new StreamReader(fileStream, true);

            var reader = new JsonTextReader(inerstr);
            reader.SupportMultipleContent = true;
            var lastlinepos = 0;
            var lastline = 1;
            var lastcolumn = 0;
            while (true)
            {
                try
                {
                    if (!reader.Read())
                    {
                        break;
                    }
                    var serializer = new JsonSerializer();
                    serializer.DefaultValueHandling = DefaultValueHandling.Ignore;
                    dataList.Add(serializer.Deserialize<T>(reader));
                    lastlinepos = ReadLength(reader, lastlinepos, ref lastline, ref lastcolumn);
                    //最后偏移时发生异常，回到异常前偏移的位置
                    errorCount = 0;
                }
                catch (Exception e)
                {

                    Console.WriteLine(e.Message);
                   Console.WriteLine("JsonParse error.");
                    Console.WriteLine(streamPosition + "***" + lastlinepos + "**" + outerstr.BaseStream.Length);

                    try
                    {
                        byte[] buf = new byte[1];
                        Stream s = inerstr.BaseStream;
                        s.Seek(streamPosition + lastlinepos, SeekOrigin.Begin);
                        s.Read(buf, 0, 1);
                        var canreadLen = fileStream.Length - streamPosition;

                        if (buf[0] == '{')
                        {
                            if (errorCount == 10)
                            {
                                lastlinepos++;
                                while (lastlinepos < canreadLen)
                                {
                                    s.Read(buf, 0, 1);
                                    if (buf[0] == '{')
                                    {
                                        errorCount = 0;
                                        break;
                                    }
                                    lastlinepos++;
                                }
                                if(lastlinepos > canreadLen - 5)
                                {
                                    break;
                                }
                                streamPosition += lastlinepos;
                                lastlinepos = 0;
                                fileStream.Position = streamPosition;
                                inerstr = new StreamReader(fileStream, true);
                                reader = new JsonTextReader(inerstr);
                                reader.SupportMultipleContent = true;
                                continue;
                            }
                            else
                            {
                                errorCount++;
                                break;
                            }
                        }
                        else
                        {
                            lastlinepos++;
                            while (lastlinepos < canreadLen)
                            {
                                s.Read(buf, 0, 1);
                                if (buf[0] == '{')
                                {
                                    errorCount = 0;
                                    break;
                                }
                                lastlinepos++;
                            }
                            if (lastlinepos > canreadLen - 5)
                            {
                                break;
                            }
                            streamPosition += lastlinepos;
                            lastlinepos = 0;
                            fileStream.Position = streamPosition;
                            inerstr = new StreamReader(fileStream, true);
                            reader = new JsonTextReader(inerstr);
                            reader.SupportMultipleContent = true;
                            continue;

                        }

                    }
                    catch(Exception)
                    {
                        fileStream = new MemoryStream();
                        outerstr = new StreamWriter(fileStream);
                        inerstr = new StreamReader(fileStream, true);
                        streamPosition = 0;
                        lastlinepos = 0;
                        break;
                    }
                }

            }
            streamPosition += lastlinepos;

            if (streamPosition > 100000000)
            {
                //未读完的数据搬到新的流
                var rest = new MemoryStream();
                fileStream.Position = streamPosition;
                fileStream.CopyTo(rest);
                fileStream = rest;
                outerstr = new StreamWriter(fileStream);
                inerstr = new StreamReader(fileStream, true);
                streamPosition = 0;
            }

            jsonEvent.Set();

            #endregion
            return dataList;
        }

        /// <summary>
        /// 读完一个对象后，从上一个对象之后的偏移 from 走过读取器读过的行和字符，返回从 streamPosition 起读过的字节数
        /// </summary>
        private static int ReadLength(JsonTextReader reader, int from, ref int line, ref int column)
        {
            if (from == 0)
            {
                //读取器从 streamPosition 重新开始
                line = 1;
                column = 0;
            }
            byte[] buf = fileStream.GetBuffer();
            int pos = streamPosition + from;
            int chars = reader.LineNumber == line ? reader.LinePosition - column : reader.LinePosition;
            for (; line < reader.LineNumber; pos++)
            {
                if (buf[pos] == '\n' || (buf[pos] == '\r' && buf[pos + 1] != '\n'))
                {
                    line++;
                }
            }
            while (chars > 0)
            {
                //UTF-8 的四字节字符在读取器中是两个 char
                chars -= buf[pos] >= 0xF0 ? 2 : 1;
                pos += buf[pos] >= 0xF0 ? 4 : buf[pos] >= 0xE0 ? 3 : buf[pos] >= 0xC0 ? 2 : 1;
            }
            column = reader.LinePosition;
            return pos - streamPosition;
        }
    }

}
