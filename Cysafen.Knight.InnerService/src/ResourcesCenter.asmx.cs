/*
 * Drives software downloads from a resource center over SOAP. A download runs on its own thread
 * named after the software id, and that name is the handle clients pass back to pause, resume,
 * stop or read progress messages. Download state lives in one static Downloads object shared by
 * all requests, because ASMX creates a new service instance per call, while message text is kept
 * in GlobalEvent. Starting a download first stops any download under the same id. Settings,
 * install launching, directory creation and File-node calls are forwarded to the same Downloads
 * object.
 */
using System.Reflection;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.IO;

using Cysafen.Knight.Core;
using Cysafen.Knight.InnerService.SoapHandler;

namespace Cysafen.Knight.InnerService
{
	/// <summary>
	/// Descript: ResourcesCenter WebService
	/// </summary>
	[WebService(Namespace = "http://tempuri.org/")]
	[System.ComponentModel.ToolboxItem(false)]

	[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]

	public class ResourcesCenter : WebService
	{
		/// <summary>
		/// Bound from the incoming UserHeader SOAP header for each method marked SoapHeader("_Uh"),
		/// so it must stay public with this name.
		/// </summary>
		public UserHeader _Uh;

		/// <summary>
		/// Per-type logger. In the field initializer, DeclaringType resolves to ResourcesCenter.
		/// </summary>
		private log4net.ILog log4 = Log.GetInstance(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// It is static so that pause, resume and stop calls made in later requests reach the same
		/// Downloads object that started the thread.
		/// </summary>
		private static readonly Cysafen.Knight.Core.ResourcesCenter.Downloads _Down = new Cysafen.Knight.Core.ResourcesCenter.Downloads();
		
		/// <summary>
        /// 获取当前网站的资源中心地址
		/// </summary>
		/// <returns>获取当前网站的资源中心地址</returns>
		[SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
		[KnightSoapExtension]
		[WebMethod(Description="获取资源中心地址，需要统一web端和winform端的统一下载方法。")]
        public string GetResourceCenter()
        {
            log4.Info("获取资源中心地址，需要统一web端和winform端的统一下载方法");
            // Returns a constant address, and nothing is read from configuration.
            return "http://download.example/SoftList.aspx";
        }
		
		/// <summary>
		/// 清除缓存的信息内容
		/// </summary>
		/// <param name="thName">线程名称</param>
		[KnightSoapExtension]
		
		[SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
		[WebMethod(Description="清除缓存的信息内容")]
		public void ClearMsg(string thName)
        {
            log4.Info("清除缓存的信息内容");
            // A null or empty name is ignored rather than passed to GlobalEvent.
            if (!string.IsNullOrEmpty(thName))
            {
                GlobalEvent.ClearMsg(thName);
			}
		}
		/// <summary>
		/// 通过线程名来获取缓存内容
		/// </summary>
		/// <param name="thName">线程名</param>
		/// <returns>缓存文本信息</returns>
		[SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
		[KnightSoapExtension]
		[WebMethod(Description="通过线程名来获取缓存内容")]
		public string GetMsg(string thName)
		{
            // Unlike ClearMsg there is no empty check here, so thName reaches GlobalEvent as
            // given.
            return GlobalEvent.GetMsg(thName);
		}
		/// <summary>
		/// 调用下载的方法来下载软件
		/// </summary>
		/// <param name="softId">软件Id号</param>
		/// <returns>线程名称</returns>
		[WebMethod(Description="下载软件")]
		[SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
		[KnightSoapExtension]
        public string StartDownloadSoft(string softId)
        {
            log4.Info("下载软件");
            //通知线程停止当前下载的任务
            StopSoftDownload(softId);
			// The preceding StopSoftDownload call asks Downloads to stop any download under this
			// id before the new thread starts. It is a direct call, not a SOAP request, so the
			// extension does not run for it. The new thread is a foreground thread by default.
			System.Threading.Thread th = new System.Threading.Thread(SoftDownload);
			// Naming the thread with softId turns the id into its handle, and PauseSoftDownload,
			// ResumeSoftDownload, StopSoftDownload and GetMsg all take this name.
			th.Name = softId;
			th.Start(softId);
			// Returns as soon as the thread has started, and the download itself goes on after the
			// SOAP response.
			return th.Name;
		}
		private void SoftDownload(object softId)
		{
			// Resets the message at thread start, even when softId turns out to be empty.
			GlobalEvent.SetMsg("");
			// A null or empty id ends the thread without downloading anything.
			if (softId != null && !string.IsNullOrEmpty(softId.ToString()))
			{
				_Down.SoftDownload(softId.ToString());
			}
		}

		/// <summary>
		/// 暂停下载
		/// </summary>
		/// <param name="thName">线程名称</param>
		/// <returns>成功返回true,失败返回false</returns>
		[WebMethod(Description="暂停下载")]
		[SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
		[KnightSoapExtension]
		public bool PauseSoftDownload(string thName)
		{
            log4.Info("暂停下载");
			// The empty-name guard here is the same in ResumeSoftDownload and StopSoftDownload:
			// false is returned without contacting Downloads.
			if (string.IsNullOrEmpty(thName))
			{
				return false;
			}
			return _Down.PauseSoftDownload(thName);
		}

		/// <summary>
		/// 继续下载
		/// </summary>
		/// <param name="thName">线程名称</param>
		/// <returns>成功返回true,失败返回false</returns>
		[WebMethod(Description = "继续下载")]
		[SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
		[KnightSoapExtension]
		public bool ResumeSoftDownload(string thName)
		{
            log4.Info("继续下载");
			if (string.IsNullOrEmpty(thName))
			{
				return false;
			}
			return _Down.ResumeSoftDownload(thName);
		}

		/// <summary>
		/// 停止下载
		/// </summary>
		/// <param name="thName">线程名称</param>
		/// <returns>成功返回true,失败返回false</returns>
		[WebMethod(Description = "停止下载")]
		[SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
		[KnightSoapExtension]
		public bool StopSoftDownload(string thName)
		{
            log4.Info("停止下载");
			if (string.IsNullOrEmpty(thName))
			{
				return false;
			}
			return _Down.StopSoftDownload(thName);
		}
		/// <summary>
		/// 用于在程序意外关闭后，停止所有
		/// </summary>
		/// <returns>实际的原因根据原有的区分，暂时返回安通知的下载线程，在上传用户自定义软件时，不返回。</returns>
		[WebMethod(Description = "停止所有的软件下载")]
		[SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
		[KnightSoapExtension]
		public bool StopSoftDownloads()
        {
            log4.Info("停止所有的软件下载");
			// Stops every download Downloads is tracking, for use after the program closed
			// unexpectedly.
			return _Down.StopSoftDownloads();
		}

		/// <summary>
		/// 获取下载的配置信息
		/// </summary>
		[WebMethod(Description = "获取下载的配置信息")]
		[SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
		[KnightSoapExtension]
		public string GetDownloadSettings()
        {
            log4.Info("获取下载的配置信息");
            return _Down.GetDownloadSettings();
		}

		/// <summary>
		/// 设置下载的配置
		/// </summary>
		/// <param name="defaultPath">默认的下载位置</param>
		/// <param name="isInstall">是否立即安装</param>
		/// <param name="isDelete">是否删除</param>
		[WebMethod(Description = "设置默认的下载位置，软件是否立即安装或者手动安装，软件下载之后是否立即删除还是不删除")]
		[SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
		[KnightSoapExtension]
		public void SetDownloadSettings(string defaultPath, string isInstall, string isDelete)			
		{
            log4.Info("设置默认的下载位置，软件是否立即安装或者手动安装，软件下载之后是否立即删除还是不删除");
            _Down.SetDownloadSettings(defaultPath, isInstall, isDelete);
		}

		/// <summary>
		/// 创建文件夹
		/// </summary>
		/// <param name="dirPath">本地文件夹的路径</param>
		[WebMethod(Description = "创建文件夹")]
		[SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
		[KnightSoapExtension]
		public void CreateDir(string dirPath)
		{
            log4.Info("创建文件夹");
			// CreateDirectory also creates any missing parent folders, and an existing folder is
			// left as it is.
			if (!Directory.Exists(dirPath))
			{
				Directory.CreateDirectory(dirPath);
			}
		}

		/// <summary>
		/// 执行安装程序
		/// </summary>
		/// <param name="id">Id</param>
		[WebMethod(Description = "执行安装程序")]
		[SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
		[KnightSoapExtension]
		public string SoftInstallStart(string id)
		{
			log4.Info("执行安装程序");
			// Returns whatever string Downloads reports for starting the installer of id.
			return _Down.SoftInstallStart(id);
		}
		/// <summary>
		/// 根据id获取路径
		/// </summary>
		/// <param name="id">Id</param>
		[WebMethod(Description = "根据id获取路径")]
		[SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
		[KnightSoapExtension]
		public string GetPathById(string id)
		{
			log4.Info("根据id获取路径");
			return _Down.GetPathById(id);
		}
		/// <summary>
		/// Adds a File node for id and path through Downloads. When either value is null or empty
		/// the call does nothing and reports nothing.
		/// </summary>
		[WebMethod(Description = "添加File节点")]
		[SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
		public void AppendFileNode(string id, string path)
		{
			log4.Info("添加File节点");
			if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(path))
			{
				_Down.AppendFileNode(id,path);
			}
		}
		/// <summary>
		/// Saves through Downloads.SaveXml. It takes no arguments and returns no result.
		/// </summary>
		[WebMethod(Description = "保存XML")]
		[SoapHeader("_Uh", Direction = SoapHeaderDirection.In)]
        [KnightSoapExtension]
		public void SaveXml()
		{
			log4.Info("保存XML");
			_Down.SaveXml();
		}
	}
}
