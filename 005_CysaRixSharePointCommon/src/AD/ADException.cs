using System;
using System.Reflection;

namespace CysaRix.SharePoint.Common.AD
{
    /// <summary>
    /// Wraps the Password Reset AD operations and normalizes the error codes and messages.
    /// </summary>
    public class ADException : Exception
    {
        //		ERROR_BAD_USERNAME                   The username that was specified could not be found.
        //		ERROR_PASSWORD_NOT_CHANGED           The new password can't be the current password.
        //		ERROR_ACCESS_DENIED                  The domain service denied access when clearing IF_DAMUSTCHANGEPWD.
        //		ERROR_LOGON_FAILURE                  The username or password that was specified could not authenticate.
        //		NERR_PasswordTooShort                The new password does not meet the length minimums set by the domain.
        //		ERROR_INVALID_PASSWORD               The old password that was specified is not correct.
        //		NERR_PasswordTooRecent               The password cannot be changed at this time.
        //		NERR_Success                         SetPassword returned without error. This does not mean that the user's
        //		                                     password was successfully written to the domain service; replication
        //		                                     latency may cause the password update to be delayed. This is rare.
        //		ERROR_PASSWORD_RESTRICTION           The update of the password failed due to domain restriction other than
        //		                                     length, recent change, or history.  With Windows Server 2003 SP1 and
        //		                                     Windows XP SP2, this error may be reported instead of ERROR_PASSWORD_
        //		                                     TOO_SHORT, ERROR_PASSWORD_TOO_RECENT, and ERROR_PASSWORD_HISTORY_CONFLICT.

        private const string ErrorCode_IncorrectPassword = "0x80070056";
        private const string ErrorCode_PasswordPolicy = "0x800708C5";

        private EPasswordExceptionType _type = EPasswordExceptionType.Unspecified;
        private string _message = "";
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ADException"/> class.
        /// </summary>
        /// <param name="innerException">The inner exception.</param>
        public ADException( Exception innerException ) : base( "", innerException )
        {
            Init();
        }

        /// <summary>
        /// Gets the type of password exception.
        /// </summary>
        /// <value>The type of password exception.</value>
        public EPasswordExceptionType PasswordExceptionType
        {
            get
            {
                return _type;
            }
        }


        /// <summary>
        /// The friendly error message.
        /// </summary>
        /// <value>The friendly error message.</value>
        public override string Message
        {
            get
            {
                return _message;
            }
        }

        private void Init()
        {
            // extract any possible exceptional cases
            ADException self = InnerException as ADException;
            // Wrapping another ADException copies its classified type and message, so nested
            // wrapping keeps the first classification.
            if( null != self )
            {
                _type = self._type;
                _message = self._message;
                return;
            }

            // A reflection wrapper only carries the invoked method's real error in its inner
            // exception, so that message is used unclassified.
            if( InnerException is TargetInvocationException )
            {
                if( null != InnerException.InnerException )
                {
                    _type = EPasswordExceptionType.Unspecified;
                    _message = InnerException.InnerException.Message;
                    return;
                }
            }
            
            // extract friendly error message, if any
            string msg = InnerException.Message;

            // Without an "HRESULT:" marker, the whole inner message is used as the friendly
            // message and the type stays Unspecified.
            string internalMsg = msg;
            int pos = msg.IndexOf( "HRESULT:" );
            if( -1 != pos )
            {
                string subMsg = msg.Substring( 0, pos );
                int posErr = subMsg.LastIndexOf( '(' );
                if( -1 != posErr )
                {
                    // The friendly text is what comes before the last '(' that precedes the
                    // marker. For example, "Bad password. (Exception from HRESULT: 0x80070056)"
                    // gives "Bad password. ".
                    internalMsg = subMsg.Substring( 0, posErr );

                    int posCode = pos + "HRESULT:".Length;
                    // One trailing character, taken to be the closing parenthesis, is dropped
                    // before the code is read.
                    string hresult = msg.Substring( posCode, msg.Length - posCode - 1 );
                    hresult = hresult.Trim();
                    switch( hresult )
                    {
                        case ErrorCode_IncorrectPassword:
                            _type = EPasswordExceptionType.IncorrectPassword;
                            break;
                        case ErrorCode_PasswordPolicy:
                            _type = EPasswordExceptionType.DoesNotMeetPolicy;
                            break;
                    }
                }   
                
                // sometimes it can come in two lines
                if( EPasswordExceptionType.Unspecified == _type )
                {
                    string detected = msg.Substring( pos );
                    if( detected.IndexOf( ErrorCode_PasswordPolicy ) != -1 )
                    {
                        _type = EPasswordExceptionType.DoesNotMeetPolicy;
                    }
                    else if( detected.IndexOf( ErrorCode_IncorrectPassword ) != -1 )
                    {
                        _type = EPasswordExceptionType.IncorrectPassword;
                    }
                }
            }

            _message = internalMsg;            
        }
    }
}
