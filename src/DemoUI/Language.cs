/*
 * Wraps a native string-table handle that supplies localized text. initSTHandle must run first and
 * setLanguage next. getValue then looks up strings, and release frees the handle. Until
 * setLanguage succeeds, IsSupport is false and every lookup returns an empty string.
 */
using System;
using System.Runtime.InteropServices;
using DemoUI.DsApiStructure;


namespace DemoUI
{
	public class Language
	{
		public IntPtr m_stHandle;
		public string m_currentLanguage;
		public bool m_isSupport;

		public Language()
		{
			m_stHandle = IntPtr.Zero;
			m_currentLanguage = "";
			m_isSupport = false;

		}

		public void release()
		{
			if(m_stHandle != IntPtr.Zero)
			{
				DsApiWrapper.AL_stFini(m_stHandle);
			}
		}

		public bool IsSupport
		{
			get
			{
				return m_isSupport;
			}
		}

		public void initSTHandle(string path, string prefix, string suffix)
		{
			m_stHandle = DsApiWrapper.AL_stInit(path, prefix, suffix);
		}

		public bool isSupportLanguage(string language)
		{
			// Only a native result of 1 counts as supported.
			byte result = DsApiWrapper.AL_stIsLangSupported(m_stHandle, language);
			if(result == 1)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Returns true whenever the language is supported, even if AL_stSetLang then returns 0 or
		/// less. In that case IsSupport stays false and getValue keeps returning empty strings.
		/// </summary>
		public bool setLanguage(string language)
		{
			if(isSupportLanguage(language))
			{
				int result = DsApiWrapper.AL_stSetLang(m_stHandle, language);
				if(result > 0)
				{
					m_currentLanguage = language;
					m_isSupport = true;
				}
				else
				{
					m_currentLanguage = "";
					m_isSupport = false;
				}

				return true;
			}
			else
			{
				m_currentLanguage = "";
				m_isSupport = false;
				return false;
			}

		}

		public string CurrentLanguage
		{
			get
			{
				return m_currentLanguage;
			}
		}


		public string[] getAvailableLanguages()
		{
			string[] list = null;
			if(m_stHandle != IntPtr.Zero)
			{
				AL_str_array_t str_array = new AL_str_array_t();
				// The struct is copied into unmanaged memory for the native call to fill. Each
				// entry is read as a UTF-16 string, then the native contents are destroyed before
				// the block itself is freed.
				IntPtr  str_array_P = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(AL_str_array_t)));
				Marshal.StructureToPtr(str_array, str_array_P, false);
				DsApiWrapper.AL_stGetSupportedLangs(m_stHandle, str_array_P);
				int count = DsApiWrapper.AL_s_arr_count(str_array_P);
				list = new string[count];
				for(int i = 0; i < count; i++)
				{
					list[i] = Marshal.PtrToStringUni(DsApiWrapper.AL_s_arr_get_at_c_str(str_array_P,i));
				}
				DsApiWrapper.AL_s_arr_destroy(str_array_P);
				Marshal.FreeCoTaskMem(str_array_P);
			}
			else
				list = new string[0];
			return list;
		}

		public string getValue(string key)
		{
			string value = "";
			if(IsSupport)
			{
				IntPtr pvalue = DsApiWrapper.AL_stGetValue(m_stHandle, key, "");
				value = Marshal.PtrToStringUni(pvalue);
			}
			return value;
		}

	}
}
