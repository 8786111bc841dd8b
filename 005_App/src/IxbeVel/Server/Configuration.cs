using System.Configuration;
using System.Xml;
using System.Diagnostics;
using Microsoft.Win32;
using VCLib.Server;
using IxbeVel.Entities;

/****************************************************
*	Параметры сервера											*
****************************************************/
namespace IxbeVel.Server
{
	/// <summary>
	/// Settings live in static fields shared by the whole process, and Create writes them. Reading
	/// them before the section is loaded yields the static-constructor defaults. Flags and fields
	/// without a default yield false or 0.
	/// </summary>
	public class Configuration : IConfigurationSectionHandler
	{
		//Устанавливает использование диаграммы состояний
		private static bool STATE_DIAGRAMM_ENABLED;
		// Устанавливает работу call-центра для всей системы
		private static bool CC_ENABLED;
		//Период опроса сервера
		private static int SERVER_POLL_INTERVAL;
		//Время до отправки сообщения DISCONNECT
		private static int CLIENT_SEND_TIMEOUT;
		//Время ожидания ACCEPT после отправки DISCONNECT
		private static int CLIENT_ACCEPT_TIMEOUT;
		//Время до передачи данных на сервер
		private static int SERVER_TOTAL_TIMEOUT;
		//Максимальное время ожидания с момента отправки сообщения
		private static int SERVER_SEND_TIMEOUT;
		//Максимальное время ожидания ACCEPT
		private static int SERVER_ACCEPT_TIMEOUT;
		//Время до выдачи сообщения об ошибке "Не определен сервер"
		private static int MESSAGE_TOTAL_TIMEOUT;
		//Таймаут сообщений на клиенте
		private static int MESSAGE_TIMEOUT;
		//Интервал проверки сервисов
		private static int MESSAGE_SERVICE_INTERVAL;
		//Количество попыток старта-остановки встроенного ipra-телефона
		private static int START_CONNECT_ATTEMPT;
		//Время ожидания для повторной попытки старта-остановки встроенного ipra-телефона, ms
		private static int START_CONNECT_TIMEOUT;
		//Время ожидания перед проверкой папки с аудиофайлами кампаний
		private static int IPRA_LOAD_FOLDER_CHECK_INTERVAL;
		//Максимальное количество файлов в папке, пока не нужно её очищать
		private static int IPRA_MAXIMUM_FILES_LOADING;
		//Структура-управление выводом диагностической информации в лог
		readonly static private BooleanSwitch TraceCallCenter =
			new BooleanSwitch("TraceCallCenter", "Записывает в лог сообщения Call-центра.");
		/// <summary>
		/// BooleanSwitch reads its state from the system.diagnostics switches section under the
		/// given name. It is off when no entry is present.
		/// </summary>
		readonly static private BooleanSwitch TraceMessageService =
			new BooleanSwitch("TraceMessageService", "Записывает в лог сообщения сервиса сообщений.");

		/// <summary>
		/// Начальные значения параметров конфигурации
		/// </summary>
		static Configuration()
		{
			// Устанавливает время опроса сервера по умолчанию
			SetServerPollInterval(3000);
			//Устанавливает время, когда совершается переход в состояние ожидания
			SetClientSendTimeout(30 * 1000);
			//Устанавливает время, когда совершается переход в состояние явной	ошибки "отсутствия связи с сервером"
			SetClientAcceptTimeout(1000 * 60);
			//Устанавливает время, когда совершается переход из состояния ожидания в состояние явной ошибки "отсутствия связи с сервером"
			SetServerTotalTimeout(1000 * 60 * 3);
			//Устанавливает время, когда совершается переход из состояния ожидания в состояние явной ошибки "не определен сервер"
			SetMessageTotalTimeout(1000 * 60 * 5);
			//Устанавливает время, когда совершается переход в состояние ожидания
			SetServerSendTimeout(35 * 1000);
			//Устанавливает время, когда совершается переход в состояние явной ошибки "метод ACCEPT не вызван"
			SetServerAcceptTimeout(65 * 1000);
			//Устанавливает количество попыток старта-остановки встроенного ipra-телефона
			SetStartConnectAttempt(3);
			//Устанавливает время для повторной попытки старта-остановки встроенного ipra-телефона
			SetStartConnectTimeout(5000);
			//Устанавливает время ожидания перед проверкой папки с аудиофайлами кампаний
			SetIpraLoadFolderCheckInterval(1);
			//Устанавливает максимальное количество файлов в папке, пока не нужно её очищать
			SetIpraMaximumFilesLoading(10);
		}

		public static bool IsStateDiagramEnabled()
		{
			// There is no default for this flag in the static constructor, so it stays false until
			// Create reads it from the "value" attribute.
			return STATE_DIAGRAMM_ENABLED;
		}

		public static bool IsCCEnabled()
		{
			// This flag also stays false until Create reads it from the "value" attribute.
			return CC_ENABLED;
		}

		public static int GetServerPollInterval()
		{
			return SERVER_POLL_INTERVAL;
		}

		public static void SetServerPollInterval(int value)
		{
			SERVER_POLL_INTERVAL = value;
		}

		public static int GetClientSendTimeout()
		{
			return CLIENT_SEND_TIMEOUT;
		}

		public static void SetClientSendTimeout(int value)
		{
			CLIENT_SEND_TIMEOUT = value;
		}

		public static int GetClientAcceptTimeout()
		{
			return CLIENT_ACCEPT_TIMEOUT;
		}

		public static void SetClientAcceptTimeout(int value)
		{
			CLIENT_ACCEPT_TIMEOUT = value;
		}

		public static int GetServerTotalTimeout()
		{
			return SERVER_TOTAL_TIMEOUT;
		}

		public static void SetServerTotalTimeout(int value)
		{
			SERVER_TOTAL_TIMEOUT = value;
		}

		public static int GetServerSendTimeout()
		{
			return SERVER_SEND_TIMEOUT;
		}

		public static void SetServerSendTimeout(int value)
		{
			SERVER_SEND_TIMEOUT = value;
		}

		public static int GetServerAcceptTimeout()
		{
			return SERVER_ACCEPT_TIMEOUT;
		}

		public static void SetServerAcceptTimeout(int value)
		{
			SERVER_ACCEPT_TIMEOUT = value;
		}

		public static bool IsTraceCallCenterEnabled()
		{
			return TraceCallCenter.Enabled;
		}

		public static int GetMessageTotalTimeout()
		{
			return MESSAGE_TOTAL_TIMEOUT;
		}

		public static void SetMessageTotalTimeout(int value)
		{
			MESSAGE_TOTAL_TIMEOUT = value;
		}

		public static int GetMessageTimeout()
		{
			// The static constructor sets no default here, so this is 0 unless the section
			// provides MessageTimeout.
			return MESSAGE_TIMEOUT;
		}

		public static void SetMessageTimeout(int value)
		{
			MESSAGE_TIMEOUT = value;
		}

		public static int GetMessageServiceInterval()
		{
			// This interval has no default in the static constructor, so it is 0 unless
			// MessageServiceInterval is configured.
			return MESSAGE_SERVICE_INTERVAL;
		}

		public static void SetMessageServiceInterval(int value)
		{
			MESSAGE_SERVICE_INTERVAL = value;
		}

		public static bool IsTraceMessageServiceEnabled()
		{
			return TraceMessageService.Enabled;
		}

		public static int GetStartConnectAttempt()
		{
			return START_CONNECT_ATTEMPT;
		}

		public static void SetStartConnectAttempt(int value)
		{
			START_CONNECT_ATTEMPT = value;
		}

		public static int GetStartConnectTimeout()
		{
			return START_CONNECT_TIMEOUT;
		}

		public static void SetStartConnectTimeout(int value)
		{
			START_CONNECT_TIMEOUT = value;
		}

		public static int GetIpraLoadFolderCheckInterval()
		{
			// The default is 1, with its unit left to the caller. Only Create can change it,
			// because the setter is private.
			return IPRA_LOAD_FOLDER_CHECK_INTERVAL;
		}

		private static void SetIpraLoadFolderCheckInterval(int value)
		{
			IPRA_LOAD_FOLDER_CHECK_INTERVAL = value;
		}

		public static int GetIpraMaximumFilesLoading()
		{
			// The default is 10, and only Create can change it, because the setter is private.
			return IPRA_MAXIMUM_FILES_LOADING;
		}

		private static void SetIpraMaximumFilesLoading(int value)
		{
			IPRA_MAXIMUM_FILES_LOADING = value;
		}

		#region IConfigurationSectionHandler Members

		/// <summary>
		/// Разбор XML-файла конфигурации
		/// </summary>
		public object Create(object parent, object configContext, XmlNode section)
		{
			// Accessing the statics here means the static constructor has already run, so every
			// default is in place before the section is parsed.
			XmlUtility.GetValue(section, "StateDiagramEnabled", ref STATE_DIAGRAMM_ENABLED, "value");
			XmlUtility.GetValue(section, "CCEnabled", ref CC_ENABLED, "value");
			//Устанавливает интервал проверки сервера
			int nval = GetServerPollInterval();
			// The current value is passed in by ref, so it is the value that remains if GetValue
			// leaves nval unchanged. Each read must be preceded by its own getter call, or the
			// previous setting's value would leak into this one.
			XmlUtility.GetValue(section, "ServerPollInterval", ref nval);
			// Values are stored as read, with no range check. Zero or negative timeouts pass
			// straight through to the static fields.
			SetServerPollInterval(nval);
			//Устанавливает время, когда совершается переход в состояние ожидания
			nval = GetClientSendTimeout();
			XmlUtility.GetValue(section, "ClientSendTimeout", ref nval);
			SetClientSendTimeout(nval);
			//Устанавливает время, когда совершается переход в состояние явной ошибки "отсутствия связи с сервером"
			nval = GetClientAcceptTimeout();
			XmlUtility.GetValue(section, "ClientAcceptTimeout", ref nval);
			SetClientAcceptTimeout(nval);
			//Устанавливает время, когда совершается переход из состояния ожидания в состояние явной ошибки "отсутствия связи с сервером"
			nval = GetServerTotalTimeout();
			// The default is 1000 * 60 * 3 = 180000 ms, which is 3 minutes.
			XmlUtility.GetValue(section, "ServerTotalTimeout", ref nval);
			SetServerTotalTimeout(nval);
			//Устанавливает время, когда совершается переход в состояние ожидания
			nval = GetServerSendTimeout();
			// The default is 35000 ms, which is 5 seconds more than the 30000 ms ClientSendTimeout
			// default.
			XmlUtility.GetValue(section, "ServerSendTimeout", ref nval);
			SetServerSendTimeout(nval);
			//Устанавливает время, когда совершается переход в состояние явной ошибки "метод ACCEPT не вызван"
			nval = GetServerAcceptTimeout();
			// The default is 65000 ms, which is 5 seconds more than the 60000 ms
			// ClientAcceptTimeout default.
			XmlUtility.GetValue(section, "ServerAcceptTimeout", ref nval);
			SetServerAcceptTimeout(nval);
			//Устанавливает время, когда совершается переход из состояния ожидания в состояние явной ошибки "не определен сервер"
			nval = GetMessageTotalTimeout();
			// The default is 1000 * 60 * 5 = 300000 ms, which is 5 minutes. That is longer than
			// the 3-minute ServerTotalTimeout default.
			XmlUtility.GetValue(section, "MessageTotalTimeout", ref nval);
			SetMessageTotalTimeout(nval);
			//Устанавливает время, когда сообщение ответа сервера (метод DataArrived()) не будет обработано и будет удалено
			nval = GetMessageTimeout();
			XmlUtility.GetValue(section, "MessageTimeout", ref nval);
			SetMessageTimeout(nval);
			//Устанавливает интервал проверки сервисов сообщений
			nval = GetMessageServiceInterval();
			XmlUtility.GetValue(section, "MessageServiceInterval", ref nval);
			SetMessageServiceInterval(nval);
			//Устанавливает количество попыток старта-остановки встроенного ipra-телефона
			nval = GetStartConnectAttempt();
			XmlUtility.GetValue(section, "StartConnectAttempt", ref nval);
			SetStartConnectAttempt(nval);
			//Устанавливает время для повторной попытки старта-остановки встроенного ipra-телефона
			nval = GetStartConnectTimeout();
			// The default is 5000 ms between attempts. With the default 3 attempts, the waits come
			// to about 15 seconds in all.
			XmlUtility.GetValue(section, "StartConnectTimeout", ref nval);
			SetStartConnectTimeout(nval);
			//Устанавливает время ожидания перед проверкой папки с аудиофайлами кампаний
			nval = GetIpraLoadFolderCheckInterval();
			XmlUtility.GetValue(section, "IpraLoadFolderCheckInterval", ref nval);
			SetIpraLoadFolderCheckInterval(nval);
			//Устанавливает максимальное количество файлов в папке, пока не нужно её очищать
			nval = GetIpraMaximumFilesLoading();
			XmlUtility.GetValue(section, "IpraMaximumFilesLoading", ref nval);
			SetIpraMaximumFilesLoading(nval);

			// The results are kept only in the static fields, so the section object returned to
			// the configuration system is null.
			return null;
		}

		#endregion
	}
}
