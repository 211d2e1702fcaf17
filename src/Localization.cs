/*
 * Holds every user-facing text of the setup window in English, Portuguese and Spanish, and chooses
 * one language once from a Windows locale id. Init must run before any Get or Format: it sets the
 * column index from the locale's primary language, then fills the table, with each key mapped to a
 * three-entry array. Get reads that array at the chosen column, Format fills its placeholders, and
 * Culture returns a CultureInfo for the same language. Program calls Init with Options.Lang, which
 * is the current UI culture's LCID or the value given by --lang.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace IcePadSetup
{
	// English, Portuguese and Spanish. Any other language is served in English.
	internal static class Localization
	{
		/// <summary>
		/// Column index into every text array: 0 is English, 1 Portuguese, 2 Spanish. Until Init
		/// runs it stays 0, so Culture reads as en-US while the table is still empty.
		/// </summary>
		private static int lang;

		/// <summary>
		/// Each value holds exactly three strings in English, Portuguese, Spanish order, and that
		/// order is what makes indexing by lang valid. The default string comparer is ordinal, so
		/// keys are case-sensitive.
		/// </summary>
		private static readonly Dictionary<string, string[]> texts =
			new Dictionary<string, string[]>();

		/// <summary>
		/// Uses indexer assignment, so a repeated key replaces the earlier entry instead of
		/// throwing, and calling Init a second time refills the table without error. Arguments must
		/// stay in en, pt, es order to line up with lang.
		/// </summary>
		private static void Add(string key, string en, string pt, string es)
		{
			texts[key] = new string[] { en, pt, es };
		}

		/// <summary>
		/// Has no fallback. An unknown key, or any call before Init has filled the table, throws
		/// KeyNotFoundException. A null key throws ArgumentNullException.
		/// </summary>
		public static string Get(string key)
		{
			return texts[key][lang];
		}

		/// <summary>
		/// Fills {0}-style slots with String.Format and no format provider, so numbers follow the
		/// thread's current culture, not the Culture property. Example: Format("stepOf", 2, 5) with
		/// lang 1 gives "Passo 2 de 5". Extra values are ignored, but a slot with no matching value
		/// throws FormatException.
		/// </summary>
		public static string Format(string key, params object[] values)
		{
			return String.Format(Get(key), values);
		}

		/// <summary>
		/// Builds a new CultureInfo on every read. Any lang other than 1 or 2 maps to en-US.
		/// </summary>
		public static CultureInfo Culture
		{
			get { return new CultureInfo(lang == 1 ? "pt-PT" : (lang == 2 ? "es-ES" : "en-US")); }
		}

		/// <summary>
		/// The table is filled after lang is set, but Add stores all three languages no matter
		/// which one was chosen. Only Get picks the column.
		/// </summary>
		public static void Init(int lcid)
		{
			// In an LCID the low ten bits hold the primary language and the upper bits the
			// sublanguage. Masking with 0x3ff keeps only the primary part. Examples: 0x0416 gives
			// 0x16, 0x0C0A gives 0x0A, and 0x0409 gives 0x09.
			int primary = lcid & 0x3ff;
			// Every regional variant shares its primary id, so Brazilian Portuguese gets these
			// texts and pt-PT as the culture. Any other id falls to English, including 0, which
			// Int32.TryParse leaves in Options.Lang when the --lang value does not parse.
			lang = primary == 0x16 ? 1 : (primary == 0x0a ? 2 : 0);

			// The install and uninstall runs each have their own title key. The Close caption here
			// and closeButton below are separate keys with the same text, so they can be changed
			// apart.
			Add("titleInstall",   "IcePad Setup",            "Instalação do IcePad",        "Instalación de IcePad");
			Add("titleUninstall", "Uninstall IcePad",        "Desinstalar o IcePad",        "Desinstalar IcePad");
			Add("minimize",       "Minimize",                "Minimizar",                   "Minimizar");
			Add("close",          "Close",                   "Fechar",                      "Cerrar");
			Add("eyebrowInstall", "Setup",                   "Instalação",                  "Instalación");

			Add("welcomeTitle",
				"Welcome to IcePad",
				"Bem-vindo ao IcePad",
				"Te damos la bienvenida a IcePad");

			Add("welcomeText",
				"IcePad turns your phone into a pad for your PC: open apps, play sounds through your microphone, control the volume and more. Setup installs IcePad, lets your phone connect on your private network and prepares your microphone for sounds. It takes about a minute. Click Install to continue.",
				"O IcePad transforma o teu telemóvel num pad para o PC: abre apps, toca sons pelo microfone, controla o volume e muito mais. O instalador instala o IcePad, deixa o telemóvel ligar-se na tua rede privada e prepara o microfone para os sons. Demora cerca de um minuto. Clica em Instalar para continuar.",
				"IcePad convierte tu móvil en un pad para el PC: abre apps, reproduce sonidos por el micrófono, controla el volumen y mucho más. El instalador instala IcePad, permite que el móvil se conecte en tu red privada y prepara el micrófono para los sonidos. Tarda alrededor de un minuto. Haz clic en Instalar para continuar.");

			// Short labels summing up the three things an install touches: the app, the network
			// permission and the microphone.
			Add("chipApp",     "IcePad app",     "App IcePad",     "App IcePad");
			Add("chipNetwork", "Private network", "Rede privada",  "Red privada");
			Add("chipMic",     "Microphone",      "Microfone",      "Micrófono");

			Add("cancel",    "Cancel",    "Cancelar",    "Cancelar");
			Add("install",   "Install",   "Instalar",    "Instalar");
			Add("uninstall", "Uninstall", "Desinstalar", "Desinstalar");
			Add("next",      "Next",      "Seguinte",    "Siguiente");
			Add("finish",    "Finish",    "Terminar",    "Finalizar");
			Add("closeButton", "Close",   "Fechar",      "Cerrar");

			Add("copyDetails", "Copy details", "Copiar detalhes", "Copiar detalles");
			Add("copied",      "Copied",        "Copiado",         "Copiado");
			Add("yes",         "Yes",           "Sim",             "Sí");
			Add("no",          "No",            "Não",             "No");
			Add("retry",       "Try again",     "Tentar novamente", "Reintentar");

			Add("installingTitle", "Installing IcePad", "A instalar o IcePad", "Instalando IcePad");

			Add("installingText",
				"This takes about a minute. Each step is shown below.",
				"Demora cerca de um minuto. Cada passo aparece abaixo.",
				"Tarda alrededor de un minuto. Cada paso aparece abajo.");

			Add("installedTitle", "Installation complete", "Instalação concluída", "Instalación completada");
			Add("installedText",  "IcePad was installed. Click Next to finish.",
				"O IcePad foi instalado. Clica em Seguinte para terminar.",
				"IcePad se ha instalado. Haz clic en Siguiente para terminar.");

			Add("installStopTitle", "Installation stopped", "A instalação parou", "La instalación se detuvo");

			Add("installStopText",
				"IcePad could not finish installing. The reason is shown below.",
				"O IcePad não conseguiu terminar a instalação. O motivo aparece abaixo.",
				"IcePad no pudo terminar la instalación. El motivo aparece abajo.");

			// Has one {0} slot for the code, so it must be read through Format, not Get. Read
			// through Get, it would show the braces literally.
			Add("installFailedCode",
				"Setup ended before finishing (code {0}). Restart your PC and run Setup again.",
				"O instalador terminou antes do fim (código {0}). Reinicia o PC e corre o instalador outra vez.",
				"El instalador terminó antes de acabar (código {0}). Reinicia el PC y vuelve a ejecutar el instalador.");

			// Each install step text is one key. stepMic warns about the delay in the text itself,
			// since that step can run long.
			Add("stepExtract", "Extracting files…",                          "A extrair os ficheiros…",   "Extrayendo los archivos…");
			Add("stepNetwork", "Letting your phone connect on your private network…",
				"A permitir que o telemóvel se ligue na tua rede privada…",
				"Permitiendo que el móvil se conecte en tu red privada…");
			Add("stepMic",     "Preparing your microphone for sounds… This can take a minute.",
				"A preparar o microfone para os sons… Pode demorar um minuto.",
				"Preparando el micrófono para los sonidos… Puede tardar un minuto.");
			Add("stepInstalled", "IcePad is installed.", "O IcePad está instalado.", "IcePad está instalado.");

			// Takes two values, the current step first and the total second, in that order for all
			// three languages.
			Add("stepOf",      "Step {0} of {1}",  "Passo {0} de {1}", "Paso {0} de {1}");
			Add("working",     "Working…",         "A trabalhar…",     "Trabajando…");
			Add("completed",   "Done",             "Concluído",        "Completado");
			Add("dontClose",   "Don't close this window.", "Não feches esta janela.", "No cierres esta ventana.");
			Add("warning",     "Needs attention",  "Requer atenção",   "Requiere atención");

			Add("readyTitle", "IcePad is ready", "O IcePad está pronto", "IcePad está listo");

			Add("readyText",
				"IcePad is installed on this PC. Open it, then scan the QR code with the IcePad app on your phone.",
				"O IcePad está instalado neste PC. Abre-o e lê o código QR com a app IcePad no telemóvel.",
				"IcePad está instalado en este PC. Ábrelo y escanea el código QR con la app IcePad en el móvil.");

			Add("openApp", "Open IcePad", "Abrir o IcePad", "Abrir IcePad");

			// Offers a restart without forcing one. rebootLater tells the user the app can still
			// be opened in the meantime.
			Add("rebootText",
				"IcePad is installed. To send sounds through your microphone, Windows needs to restart once. Until then, IcePad works, but your sounds may not reach the microphone. Save your work before restarting.",
				"O IcePad está instalado. Para enviar sons pelo microfone, o Windows precisa de reiniciar uma vez. Até lá, o IcePad funciona, mas os sons podem não chegar ao microfone. Guarda o teu trabalho antes de reiniciar.",
				"IcePad está instalado. Para enviar sonidos por el micrófono, Windows tiene que reiniciarse una vez. Hasta entonces, IcePad funciona, pero puede que los sonidos no lleguen al micrófono. Guarda tu trabajo antes de reiniciar.");

			Add("rebootNow",   "Restart now",                         "Reiniciar agora",                        "Reiniciar ahora");
			Add("rebootLater", "Restart later and open IcePad now",   "Reiniciar mais tarde e abrir o IcePad agora", "Reiniciar más tarde y abrir IcePad ahora");

			Add("appOpenTitle", "IcePad is open", "O IcePad está aberto", "IcePad está abierto");

			// The install and uninstall versions differ only in which run they say is waiting.
			// Both are paired with the closeApp button text.
			Add("appOpenInstall",
				"IcePad is still running, also next to the clock. Close it to continue the installation.",
				"O IcePad ainda está a correr, também junto ao relógio. Fecha-o para continuar a instalação.",
				"IcePad sigue en marcha, también junto al reloj. Ciérralo para continuar con la instalación.");

			Add("appOpenUninstall",
				"IcePad is still running, also next to the clock. Close it to continue removing it.",
				"O IcePad ainda está a correr, também junto ao relógio. Fecha-o para continuar a desinstalação.",
				"IcePad sigue en marcha, también junto al reloj. Ciérralo para continuar con la desinstalación.");

			Add("closeApp", "Close IcePad", "Fechar o IcePad", "Cerrar IcePad");

			Add("eyebrowUninstall", "Uninstall",   "Desinstalação", "Desinstalación");
			Add("removeTitle",      "Remove IcePad", "Remover o IcePad", "Quitar IcePad");

			// The three uninstall chips below match the three items listed here: the app, the
			// sounds and the network permission.
			Add("removeText",
				"This removes IcePad from this PC: the app, the sounds through your microphone and the network permission for your phone. Your microphone goes back to how it was. It can take a minute. Click Uninstall to continue.",
				"Isto remove o IcePad deste PC: a app, os sons pelo microfone e a permissão de rede para o telemóvel. O microfone volta a ficar como estava. Pode demorar um minuto. Clica em Desinstalar para continuar.",
				"Esto quita IcePad de este PC: la app, los sonidos por el micrófono y el permiso de red para el móvil. El micrófono vuelve a quedar como estaba. Puede tardar un minuto. Haz clic en Desinstalar para continuar.");

			Add("chipTheApp",     "The app",                       "A app",                    "La app");
			Add("chipSounds",     "Sounds through the microphone", "Sons pelo microfone",      "Sonidos por el micrófono");
			Add("chipPermission", "Network permission",            "Permissão de rede",        "Permiso de red");

			Add("askDataTitle", "Also delete your data?",
				"Apagar também os teus dados?",
				"¿Eliminar también tus datos?");
			// The answer decides between the two removed messages further down: Yes pairs with
			// removedDeleted, and No pairs with removedKept, which says the data stays for a
			// reinstall.
			Add("askDataText",
				"Also delete your pad, sounds, settings and paired phones? Choose No to keep them for a reinstall.",
				"Apagar também o teu pad, sons, definições e telemóveis emparelhados? Escolhe Não para os guardar para uma nova instalação.",
				"¿Eliminar también tu pad, sonidos, ajustes y móviles vinculados? Elige No para conservarlos para una nueva instalación.");

			Add("removingTitle", "Removing IcePad", "A remover o IcePad", "Quitando IcePad");

			Add("removingText",
				"This can take a minute. Each step is shown below: wait until it says it has finished.",
				"Pode demorar um minuto. Cada passo aparece abaixo: espera até dizer que terminou.",
				"Puede tardar un minuto. Cada paso aparece abajo: espera hasta que indique que ha terminado.");

			// The un-prefixed steps mirror the install steps in reverse, with unStepData for the
			// optional deletion of the user's data.
			Add("unStepMic",     "Restoring your microphone… This can take a minute.",
				"A repor o microfone… Pode demorar um minuto.",
				"Restaurando el micrófono… Puede tardar un minuto.");
			Add("unStepNetwork", "Removing the network permission…",
				"A remover a permissão de rede…",
				"Quitando el permiso de red…");
			Add("unStepData",    "Deleting your pad, sounds and settings…",
				"A apagar o teu pad, sons e definições…",
				"Eliminando tu pad, sonidos y ajustes…");
			Add("unStepCleanup", "Removing IcePad settings…",  "A remover as definições do IcePad…", "Quitando los ajustes de IcePad…");
			Add("unStepFiles",   "Removing IcePad files…",     "A remover os ficheiros do IcePad…",  "Quitando los archivos de IcePad…");

			Add("removeStopTitle", "Removal stopped", "A remoção parou", "La desinstalación se detuvo");

			Add("removeStopText",
				"IcePad could not finish removing. The reason is shown below.",
				"O IcePad não conseguiu terminar a remoção. O motivo aparece abaixo.",
				"IcePad no pudo terminar de quitarse. El motivo aparece abajo.");

			// Has one {0} slot for the code, like installFailedCode, so it too must go through
			// Format.
			Add("removeFailedCode",
				"The uninstaller ended before finishing (code {0}). Restart your PC and try uninstalling again.",
				"O desinstalador terminou antes do fim (código {0}). Reinicia o PC e tenta desinstalar novamente.",
				"El desinstalador terminó antes de acabar (código {0}). Reinicia el PC y vuelve a intentar desinstalarlo.");

			Add("removedTitle",   "IcePad was removed", "O IcePad foi removido", "IcePad se ha quitado");

			Add("removedKept",
				"IcePad was removed from this PC and your microphone is back to how it was. Your pad and sounds were kept. Install IcePad again to use them.",
				"O IcePad foi removido deste PC e o microfone voltou a ficar como estava. O teu pad e os sons foram guardados. Instala o IcePad novamente para os usar.",
				"IcePad se ha quitado de este PC y el micrófono vuelve a estar como antes. Tu pad y tus sonidos se han conservado. Vuelve a instalar IcePad para usarlos.");

			Add("removedDeleted",
				"IcePad and your data were removed from this PC, and your microphone is back to how it was.",
				"O IcePad e os teus dados foram removidos deste PC, e o microfone voltou a ficar como estava.",
				"IcePad y tus datos se han quitado de este PC, y el micrófono vuelve a estar como antes.");

			// Each of these has one {0} slot for the text of whatever stopped the window. Both are
			// read through Format.
			Add("startFailed", "Could not start: {0}", "Não foi possível começar: {0}", "No se pudo empezar: {0}");
			Add("crashed",     "The setup window stopped: {0}", "A janela de instalação parou: {0}", "La ventana de instalación se detuvo: {0}");
		}
	}
}
