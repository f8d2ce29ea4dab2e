/*
 * Unity launcher that updates a program before starting it. SendGet fetches a JSON version record
 * into HttpGs, and onUpdate compares it with the local version.txt. If an update is needed,
 * DownloadUpdate saves the archive beside the data folder while Load shows its progress from the
 * shared UpdateFile. UnzipWithPath then extracts the archive, writes the new version, and calls
 * OpenExe, which deletes the archive, launches the executable and quits. OpenExe is also the
 * direct exit when no update is needed.
 */
using System;
using System.IO;//文件命名空间
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// Filled from the remote JSON by JsonUtility, which matches public field names, or built from the
/// local file text.
/// </summary>
[Serializable]
public class GameStatus
{
    public string version;
    public string url;
    public int size;
    public GameStatus(string vs)
    {
        version = vs;
    }
}

public class updatefile : MonoBehaviour
{
    bool Success = false;
    private GameStatus HttpGs;
    private WWW UpdateFile; //更新文件
    public Text uptext;
    public Slider slider;
    public string UpdateUrl = "http://download.updates.example/classpcupdate/update.txt";//这个txt里面是网络上的版本配置
    string Rar = "update.rar";
    string RunExe = "classweiqi.exe";

    /// <summary>
    /// At 1, UnzipWithPath yields a frame after every extracted entry.
    /// </summary>
    private int indicatorStep = 1;
    private int totalCount;
    private int doneCount;

    void Start()
    {
        Screen.SetResolution(600, 100, false);
        StartCoroutine(SendGet(UpdateUrl));//开启更新程序
    }
    //显示数据加载进度
    public IEnumerator Load()
    {
        // Runs alongside DownloadUpdate. UpdateFile is already set because that coroutine assigns
        // it before its first yield. Example: progress 0.456 shows "45%".
        while (!UpdateFile.isDone)
        {
            //进度条显示
            slider.value = UpdateFile.progress;
            uptext.text = "正在更新  " + (int)(UpdateFile.progress * 100) % 100 + "%";
            yield return 1;
        }
        if (UpdateFile.error != null)
        {
            uptext.text = "更新失败，请检查网络！";
        }

    }

    // 读取本地版本文件
	public GameStatus LoadVersionFile(){
		if (File.Exists (Application.dataPath+"/../version.txt")) {

			using (StreamReader fs = new StreamReader (Application.dataPath + "/../version.txt")) {
			if(fs!=null){
				// The whole file becomes the version. float.Parse later accepts surrounding
				// whitespace such as a trailing newline. An empty file returns null and so forces
				// an update.
				string data = fs.ReadToEnd();
				if (data.Length > 0) {
						
						return new GameStatus (data);
				}
			}
			}
		}
			return null;
	}

    void onUpdate()
    {
        //比较逻辑是:HttpGs是网络上的版本配置文件，gs是本地的版本文件，如果gs不存在或gs中的"version"属性小于HttpGs的"version"属性，就进行热更新
        bool isUpdate = false;
		GameStatus gs = LoadVersionFile();

        if (gs == null)
        {
            isUpdate = true;
        }
        else
        {
			// Versions compare as floats, not as dotted parts. For example, "1.10" parses as 1.1,
			// which is lower than "1.2".
			if (float.Parse(gs.version, CultureInfo.InvariantCulture) < float.Parse( HttpGs.version, CultureInfo.InvariantCulture))
            {
                isUpdate = true;
            }
        }
        if (!isUpdate)
        {
            slider.value = 1;
            uptext.text = "版本已经是最新！";
            OpenExe();
            return;
        }
        // Both coroutines start in this order so UpdateFile exists before Load polls it.
        StartCoroutine(DownloadUpdate(HttpGs.url, Application.dataPath + "/../" + Rar));
        StartCoroutine(Load());
    }


    public IEnumerator DownloadUpdate(string url, string localPath)
    {
        UpdateFile = new WWW(url);
        yield return UpdateFile;
        if (UpdateFile.error != null)
        {
            yield break;//失败由Load()提示
        }
        byte[] b = UpdateFile.bytes;
        File.WriteAllBytes(localPath, b);
        StartCoroutine(UnzipWithPath(localPath));
    }

	
	/// <param name="path">zip压缩包的位置</param>
	public IEnumerator UnzipWithPath(string path){
		// Cuts at the last '/', so extraction goes into the folder above the data folder, where
		// the archive was saved.
		string dirPath = path.Substring(0, path.LastIndexOf ('/'));
		ZipEntry zip = null;
		ZipInputStream zipInStream = new ZipInputStream(File.OpenRead(path));
		try{
			while ((zip = zipInStream.GetNextEntry()) != null) {
				UnzipFile(zip, zipInStream, dirPath);
				doneCount++;
				if (doneCount%indicatorStep == 0)
				{
					yield return new WaitForEndOfFrame();
				}
		
			}
		}finally{
			// If an entry throws, the exception leaves the coroutine here. version.txt is then not
			// rewritten and OpenExe is not reached.
			zipInStream.Close();//先关闭输入流，确保资源能够成功被释放，不然会出现资源占用现象
		}
        //更新版本
        byte[] b = System.Text.Encoding.UTF8.GetBytes(HttpGs.version);
        // Written only after every entry is extracted, so an interrupted update is retried on the
        // next run.
        File.WriteAllBytes(Application.dataPath+"/../version.txt", b);
        OpenExe();
    }

	//打开程序并删除更新包
    void OpenExe()
    {
        string filePath = Application.dataPath + "/../" + Rar;//压缩文件路径
        //如果文件已存在
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }
        // The executable path is handed to OpenURL to start it before the launcher exits.
        Application.OpenURL(Application.dataPath + "/../" + RunExe);
        Application.Quit();
    }
    //判断是否为文件夹
    static bool IsDirectory(string path)
    {
        // Archive directory entries end with '/'. The path is never empty because it always
        // contains dirPath + "/".
        if (path[path.Length - 1] == '/')
        {
            return true;
        }
        return false;
    }


    static void UnzipFile(ZipEntry zip, ZipInputStream zipInStream, string dirPath)
    {
        try
        {
            if (!string.IsNullOrEmpty(zip.Name))
            {
                string path = dirPath + "/" + zip.Name;
                string root = Path.GetFullPath(dirPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                // Example: an entry named "../x" resolves above dirPath, fails this prefix test,
                // and aborts extraction.
                if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                {
                    throw new IOException("Zip entry is outside the target directory: " + zip.Name);
                }
                if (IsDirectory(path))
                {
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                else
                {
                    if (File.Exists(path))
                    {//强制删除
                        File.Delete(path);
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    FileStream fileStream = File.Create(path);//创建新文件
                    int size = 2048;
                    byte[] data = new byte[size];
                    while (true)
                    {
                        // Read returns 0 at the end of the current entry, not the whole archive,
                        // which ends this file.
                        size = zipInStream.Read(data, 0, data.Length);
                        if (size > 0)
                        {
                            fileStream.Write(data, 0, size);
                        }
                        else
                        {
                            break;
                        }
                    }
                    fileStream.Close();
                }
            }
        }
        catch (Exception)
        {
            throw;//不能继续跑，抛出异常结束当前线程
        }
    }





    IEnumerator SendGet(string _url)//用来和web数据同步
    {

        WWW getData = new WWW(_url);
        //用来和web数据同步
        yield return getData;
        if (getData.error != null)
        {
            //网络异常或请求超时
            uptext.text = "更新失败，请检查网络！";
        }
        else
        {
            Success = true;
			// On failure the error message stays on screen and nothing further runs.
			HttpGs = JsonUtility.FromJson<GameStatus>(getData.text);
			
            StopCoroutine("SendGet");//停止获取版本信息
            
                onUpdate();
            
            
        }
    }




}
