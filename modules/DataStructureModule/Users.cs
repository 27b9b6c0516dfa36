using System;

namespace Ray.Aproject.DataStructureModule.Users
{
    #region Enum

    /// <summary>
    /// The kind of user that the program runs for.
    /// </summary>
    public enum UserType
    {
        Dentist
    }

    #endregion

    /// <summary>
    /// The user that the program runs for: the user type and the hospital code.
    /// </summary>
    public class Users
    {
        #region Properties

        public UserType UserType { get; private set; }

        public string HospitalCode { get; private set; }

        #endregion

        #region Constructor

        public Users(UserType userType, string hospitalCode)
        {
            UserType = userType;
            HospitalCode = hospitalCode ?? string.Empty;
        }

        #endregion
    }

    /// <summary>
    /// Creates the user of the given type for the given hospital.
    /// </summary>
    public static class UserFactory
    {
        public static Users CreateUser(UserType userType, string hospitalCode)
        {
            return new Users(userType, hospitalCode);
        }
    }
}
