/*
 * Decides whether a request type may run by mapping its string to one on/off switch in the web
 * application's appSettings. CheckApiAccess picks the switch, each Allow method names one
 * appSettings key, and GetBoolConfigParameter reads that key. Session-token validity is the one
 * type allowed without a switch, and any type the switch does not list is refused.
 */
using System;
using System.Configuration;
using System.Web.Configuration;
namespace QuataRex
{
	public class ApiSecurity
	{
		/// <summary>
		/// CheckApiAccess matches these string values case-sensitively, not the constant names, so
		/// DELETE_SESSION_TOKEN stands for "expire_session_token" and ACTIVATE_OTP_DEVICE for
		/// "active_oath_device".
		/// </summary>
		public const string CREATE_SESSION_TOKEN = "create_session_token";
		public const string DELETE_SESSION_TOKEN = "expire_session_token";
		
		public const string FIND_DEVICE = "find_device";
		public const string FIND_USER = "find_user";
		public const string FIND_USERS = "find_users";

		public const string ASSIGN_DEVICE = "assign_device";
		public const string UNASSIGN_DEVICE = "unassign_device";
		
		public const string IS_USER_PUSH_AUTHENTICATED = "is_user_push_authenticated";
		public const string IS_SESSION_TOKEN_VALID = "is_session_token_valid";
		public const string PRE_ENROLL = "pre_enroll";
		public const string ADD_U2F_USER_ACCOUNT = "add_u2f_user";
		public const string VERIFY_U2F_USER_ACCOUNT = "validate_u2f_user";
		public const string VERIFY_USER_ACCOUNT = "validate_user";
		public const string ADD_U2F_USER_DEVICE = "add_u2f_device";
		public const string ADD_OATH_USER_ACCOUNT = "add_oath_user";
		public const string UPDATE_USER = "update_user";
		public const string ADD_USER = "add_user";
		public const string DELETE_USER = "delete_user";
		public const string GET_OATH_USER_DEVICE_QRCODE = "get_oath_device_qrcode";
		public const string PROVISION_OATH_DEVICE = "provision_oath_device";
		public const string ADD_OATH_USER_DEVICE = "add_oath_device";
		public const string DELETE_SECRET_KEY = "delete_key";
		public const string DELETE_ALL_SECRET_KEYS = "delete_all_keys";
		public const string VALIDATE_OTP = "validate_oath_otp";
		public const string SEND_OTP = "send_oath_otp";
		public const string SEND_PUSH_MESSAGE = "send_push_message";
		public const string ACTIVATE_OTP_DEVICE = "active_oath_device";
		public const string SYNC_OTP_DEVICE = "sync_oath_device";
		public const string PRE_ENROLL_RESP = "u2f_register_request";
		public const string ENROLL = "enroll";
		public const string GENERIC = "generic";
		public const string PRE_SIGN = "pre_sign";
		public const string PRE_SIGN_RESP = "u2f_sign_request";
		public const string SIGN = "sign";
		public const string RECEIVE_PUSH_RESPONSE = "receive_push_response";
		public const string TAP_AUTH_RESPONSE = "tap_auth_response";
		public const string REGISTER_USER_ACCOUNT = "add_push_user_device";
		public const string DELETE_USER_ACCOUNT = "delete_push_user_device";
		public const string UPDATE_USER_ACCOUNT = "update_push_user_device";
		public const string PROVISION_PUSH_DEVICE = "provision_push_device";
		public const string IVR_PUSH = "ivr_push";

		public static bool CheckApiAccess(string reqType) {
    		switch(reqType) {
    		case IS_SESSION_TOKEN_VALID: return true;
    		case SEND_PUSH_MESSAGE: return AllowSendPush();
    		
    		case PRE_ENROLL: 
    		case ENROLL: return AllowU2FEnroll();
    		// PRE_SIGN and SIGN share Access.AllowU2FSign, just as PRE_ENROLL and ENROLL share
    		// Access.AllowU2FEnroll.
    		case PRE_SIGN: 
    		case SIGN: return AllowU2FSign();
    		case DELETE_SECRET_KEY: return AllowU2FDeleteKey();
    		case DELETE_ALL_SECRET_KEYS: return AllowU2FDeleteKeys();
    		case VALIDATE_OTP: return AllowValidatePasscode();
    		case SEND_OTP: return AllowSendPasscode();

			// Activating and provisioning an OATH device share Access.AllowActivateSoftToken.
			case ACTIVATE_OTP_DEVICE:
			case PROVISION_OATH_DEVICE: return AllowActivateSoftToken();
			case VERIFY_U2F_USER_ACCOUNT:
			case VERIFY_USER_ACCOUNT: return AllowValidateUser();
			// U2F, OATH and plain user additions are all gated by the single Access.AllowAddUser
			// key.
			case ADD_U2F_USER_ACCOUNT:
			case ADD_OATH_USER_ACCOUNT:
			case ADD_USER: return AllowAddUser();

   			// All six push-device and push-response types share Access.AllowPushResponse, so
   			// turning it off blocks every one of them.
   			case RECEIVE_PUSH_RESPONSE:
			case REGISTER_USER_ACCOUNT:
			case DELETE_USER_ACCOUNT:
			case TAP_AUTH_RESPONSE:
			case UPDATE_USER_ACCOUNT:
		    case PROVISION_PUSH_DEVICE: return AllowPushResponse();
		    case IVR_PUSH: return AllowIvr();
    		}

    		// Reached by null and by every listed constant with no case, such as FIND_USER,
    		// DELETE_USER, GENERIC or CREATE_SESSION_TOKEN, so these are always refused.
    		return false;			
		}

		/// <summary>
		/// Each Allow method reads one appSettings key through GetBoolConfigParameter, so a missing
		/// key means the action is refused.
		/// </summary>
		public static bool AllowSendPush() {
			return GetBoolConfigParameter("Access.AllowSendPush");
		}

		public static bool AllowPushResponse() {
			return GetBoolConfigParameter("Access.AllowPushResponse");
		}

		public static bool AllowIvr() {
			return GetBoolConfigParameter("Access.AllowIvr");
		}

		public static bool AllowAddUser() {
			return GetBoolConfigParameter("Access.AllowAddUser");
		}

		public static bool AllowValidateUser() {
			return GetBoolConfigParameter("Access.AllowValidateUser");
		}

		public static bool AllowU2FSign() {
			return GetBoolConfigParameter("Access.AllowU2FSign");
		}

		public static bool AllowU2FEnroll() {
			return GetBoolConfigParameter("Access.AllowU2FEnroll");
		}

		public static bool AllowU2FDeleteKey() {
			return GetBoolConfigParameter("Access.AllowU2FDeleteKey");
		}

		public static bool AllowU2FDeleteKeys() {
			return GetBoolConfigParameter("Access.AllowU2FDeleteKeys");
		}

		public static bool AllowValidatePasscode() {
			return GetBoolConfigParameter("Access.AllowValidatePasscode");
		}

		public static bool AllowSendPasscode() {
			return GetBoolConfigParameter("Access.AllowSendPasscode");
		}

		public static bool AllowActivateSoftToken() {
			return GetBoolConfigParameter("Access.AllowActivateSoftToken");
		}

		/// <summary>
		/// Opens the root web configuration again on every call; nothing is cached here.
		/// </summary>
		private static bool GetBoolConfigParameter(string parameter) {
	        System.Configuration.Configuration rootWebConfig = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("~");
	        // An empty appSettings section, a missing key and an empty value all fall through to
	        // false.
	        if (rootWebConfig.AppSettings.Settings.Count > 0)
	        {
	            KeyValueConfigurationElement customSetting = rootWebConfig.AppSettings.Settings[parameter];
	            if (customSetting != null)
	            {
	                if ( !string.IsNullOrEmpty(customSetting.Value) )
	                {
	                	// Only "true" in any letter case or exactly "1" enables a switch: "True"
	                	// becomes "TRUE" and passes, while "yes", "0" or " true" with a leading
	                	// space give false.
	                	if (customSetting.Value.ToUpper().Equals("TRUE") || customSetting.Value.ToUpper().Equals("1"))	{
	                		return true;
	                	}
	                }
	            }
			}
			return false;
		}
	}
}
