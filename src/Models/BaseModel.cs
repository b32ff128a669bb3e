/*
 * Gives each model a reflection-driven client for one back-end address. Every request is a list of
 * string rows: an identity row from InitList, a name row headed by the table or join name, and a
 * value row headed by the verb. CallWebService posts it as JSON, retries while the server answers
 * 503, and returns rows of text. Most operations first run DynamicRefreshToken, which can replace
 * the token and expiration that later requests carry. Replies fill this object's properties, or
 * new instances in QueryList for Query and Join. Null travels as ∅, and dates travel as 12-hour
 * text with AM or PM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Reflection;
using System.Net;
using System.IO;
using System.Runtime.Serialization.Json;

using System.Linq.Expressions;
using System.Net.Http;

namespace JalsaLor.Models
{
    /// <summary>
    /// Marks the properties Obtain sends as keys for Fetch, Delete and Access, each only when its
    /// value is non-null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public class FetchKey : Attribute { }

    /// <summary>
    /// Marks the properties Obtain sends as keys for Login, which uses the verb Select, in place of
    /// FetchKey ones.
    /// </summary>
    public class SelectKey : Attribute { }

    public class ReadOnlyUI : Attribute { }

    public class Encrypt : Attribute { }

    public class EncryptOff : Attribute {}

    public class OrderBy : Attribute {}

    public class WriteOnly : Attribute {}

    public class WriteOnlyYouth : Attribute { }

    public abstract class BaseModel
    {
        /// <summary>
        /// One HttpClient is shared by every model instance; PostAsync adds the JSON Accept header
        /// to it the first time it finds none.
        /// </summary>
        private static HttpClient _httpClient = new HttpClient();


        /// <summary>
        /// Goes into each request's identity row through InitList and is handed to
        /// RefreshTokenMethod; DynamicRefreshToken replaces it together with the expiration.
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// MinValue when the member had no recorded expiration or the string constructor was used.
        /// </summary>
        private DateTime _expiration;

        /// <summary>
        /// Fixes the decimal separator to a period so decimals are written and parsed the same way
        /// under any culture, e.g. 12.5m goes out as "12.5".
        /// </summary>
        private static  System.Globalization.NumberFormatInfo nfiCost = new System.Globalization.NumberFormatInfo()
                                        {
                                            NumberDecimalSeparator = "."
                                        }; 

        /// <summary>
        /// Returns a new token and expiration, or null when none could be got; CallWebService also
        /// calls it with 0, an empty token and MinValue and looks only at whether the result is
        /// null.
        /// </summary>
        public delegate Task<NewTokenAndExpiration> RefreshTokenDelegate(int memId, string token, DateTime expiration);

        public RefreshTokenDelegate RefreshTokenMethod { get; set; }

        /// <summary>
        /// Filled by Query and Join with one new instance of the same model type per returned value
        /// row, in the order SortList gives.
        /// </summary>
        public List<object> QueryList { get; set; }

        /// <summary>
        /// Type.GetType resolves the model from this namespace plus TableName, so TableName must
        /// equal the class name for any reflection-based call to work.
        /// </summary>
        private const string modelNameSpace   = "JalsaLor.Models";
        /// <summary>
        /// Month/day/year with a 12-hour hour and no AM/PM designator; writers append " AM" or "
        /// PM" themselves, and ConvertExact strips it before parsing.
        /// </summary>
        private const string format12HourEnUsDate = "M/d/yyyy h:mm:ss";
        /// <summary>
        /// Maximum attempts while the server answers ServiceUnavailable; with 100 ms between tries,
        /// that is about five seconds of pauses.
        /// </summary>
        private const int unavailableTries = 50;

        /// <summary>
        /// With this constructor RefreshTokenMethod stays null, so no refresh happens, MyMemId is 0
        /// and the expiration is MinValue.
        /// </summary>
        public BaseModel(string accessToken)
        {
            _accessToken = accessToken;
        }

        /// <summary>
        /// Takes the member id, token and last expiration from the member so requests and refreshes
        /// carry them; BuildObjectList creates result rows through this constructor shape.
        /// </summary>
        public BaseModel(Member mem, RefreshTokenDelegate refreshToken)
        {
            this.MyMemId = mem.MemId;
            this._accessToken = mem.AccessToken;
            if (!mem.MemLastTokenExpirationTime.HasValue)
            {
                _expiration = DateTime.MinValue;
            }
            else
            {
                this._expiration = mem.MemLastTokenExpirationTime.Value;

            }
            this.RefreshTokenMethod = refreshToken;
        }

        public string AccessToken
        {
            get { return _accessToken; }
        }

        public abstract string TableName { get; }

        public abstract string TablePrefix { get; }

        /// <summary>
        /// Returns the name of the property in a lambda, e.g. () =&gt; GroId gives "GroId"; the
        /// cast throws if the body is not a plain member access.
        /// </summary>
        public string GetPropertyName<TValue>(Expression<Func<TValue>> propertyId)
        {
            return ((MemberExpression)propertyId.Body).Member.Name;
        }

        /// <summary>
        /// Each operation clears it when it starts and sets it on failure, so after a false return
        /// it holds the reason.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Sent in every identity row and passed to RefreshTokenMethod; it is 0 unless it is set or
        /// taken from a Member.
        /// </summary>
        public int MyMemId { get; set; } 

        /// <summary>
        /// Replaces only the token; the expiration is unchanged and RefreshTokenMethod is not
        /// called.
        /// </summary>
        public void ResetAccess(string access)
        {
            _accessToken = access; 
        }

        /// <summary>
        /// Returns true when there is no RefreshTokenMethod or when the delegate gave a new token;
        /// on null it sets ErrorMessage and returns false so the caller sends nothing.
        /// </summary>
        private async Task<bool> DynamicRefreshToken()
        {
            if (RefreshTokenMethod == null)
            {
                return true;
            }
            NewTokenAndExpiration newToken = await  RefreshTokenMethod(MyMemId, _accessToken, _expiration);
            if (newToken == null)
            {
                ErrorMessage = "Internet is currently unavailable, please try later";
                return false;
            }

            this._accessToken = newToken.Token;
            this._expiration = newToken.TokenExpiration;


            return true;
        }

        /// <summary>
        /// Insert and Update differ only in the verb they pass to UpIn; both need a successful
        /// token refresh before any request is built.
        /// </summary>
        public async Task<bool> Insert()
        {
            if (!await DynamicRefreshToken())
            {
                return false;
            }

            return await UpIn("Insert");
        }

        public async Task<bool> Update()
        {
            if (!await DynamicRefreshToken())
            {
                return false;
            }

            return await UpIn("Update");
        }

        /// <summary>
        /// Sends every property whose name starts with TablePrefix, then copies back only returned
        /// fields whose names end in LastUpdateTime, LastUpdateUser or Id. Any exception, including
        /// an unresolved type or a short reply, becomes a generic ErrorMessage and false.
        /// </summary>
        private async Task<bool> UpIn(string verb)
        {
            ErrorMessage = string.Empty;
            PropertyInfo propertyInfo = null;
            try
            {
                List<List<string>> requestList = this.InitList();
                List<string> request0 = new List<string>();
                List<string> request1 = new List<string>();

                request0.Add(this.TableName);
                request1.Add(verb);

                // Resolves the concrete model type so the derived class's properties are listed; a
                // null type makes the next line throw into the catch.
                Type myType = Type.GetType(modelNameSpace + "." + this.TableName);

                PropertyInfo[] myPropertyInfo = myType.GetProperties();

                foreach (PropertyInfo propertyInfoCx in myPropertyInfo)
                {
                    propertyInfo = propertyInfoCx;

                    // Only prefixed properties are columns, so base members such as ErrorMessage
                    // or MyMemId, and names with another prefix such as GrmReadonly on Group, are
                    // not sent.
                    if ((propertyInfo.Name.StartsWith(TablePrefix)))
                    {
                        // A null AutPasswordXam is left out entirely, so the server gets neither
                        // its name nor ∅ for it.
                        if (propertyInfo.Name == "AutPasswordXam" && propertyInfo.GetValue(this) == null)
                        {
                            continue;
                        }

                        request0.Add(propertyInfo.Name);
                        // Null values travel as the ∅ marker, which every reply parser here turns
                        // back into null.
                        if (propertyInfo.GetValue(this) == null)
                        {
                            request1.Add("∅");
                        }
                        else
                        {
                            // Byte arrays are sent as the UTF-16 text of their bytes; Obtain and
                            // BuildObjectList reverse this with Encoding.Unicode.GetBytes.
                            if (propertyInfo.PropertyType.Name == "Byte[]")
                            {
                                request1.Add(Encoding.Unicode.GetString((byte[])propertyInfo.GetValue(this)));
                            }
                            else
                            {
                                // Both DateTime and DateTime? pass, since the nullable type's full
                                // name contains the inner type's name; the length check rules out
                                // shorter type names.
                                if (propertyInfo.PropertyType.Name.Length >= "DateTime".Length && propertyInfo.PropertyType.FullName.Contains("DateTime"))
                                {
                                    DateTime dateTime = (DateTime)propertyInfo.GetValue(this);

                                    // Only hours 12 and over are shifted, so the date part never
                                    // changes; e.g. 14:05:09 prints as 2:05:09 and gets " PM",
                                    // while 00:30:00 prints as 12:30:00 because h shows hour 0 as
                                    // 12, and gets " AM".
                                    bool afternoon = ((dateTime.Hour) >= 12 ? true : false);

                                    if (afternoon)
                                    {
                                        dateTime = dateTime.AddHours(-12);
                                    }

                                    string result = dateTime.ToString(format12HourEnUsDate, System.Globalization.CultureInfo.InvariantCulture);

                                    if (afternoon)
                                    {
                                        result = result + " PM";
                                    }
                                    else
                                    {
                                        result = result + " AM";
                                    }
                                    request1.Add(result);
                                   
                                }
                                else
                                {
                                    // Decimals use nfiCost so the separator is a period whatever
                                    // the current culture.
                                    if (propertyInfo.PropertyType.Name == "Decimal")
                                    {
                                        decimal dec = (decimal)propertyInfo.GetValue(this);
                                        string str = dec.ToString(nfiCost);

                                        request1.Add(str);
                                    }
                                    else
                                    {
                                        // Other values use their own ToString, e.g. a bool goes
                                        // out as True or False, which Convert.ChangeType reads
                                        // back.
                                        request1.Add(propertyInfo.GetValue(this).ToString());
                                    }

                                }
                            }
                        }
                    }
                }

                requestList.Add(request0);
                requestList.Add(request1);

                List<List<string>> responseList = new List<List<string>>();

                string containsError = await this.SendRowsToServer(requestList, responseList);

                if (containsError != string.Empty)
                {
                    this.ErrorMessage = containsError;
                    return false;
                }

                // Only responseList[0] as names and responseList[1] as values are read; any
                // further rows are ignored.
                for (int responseCx = 0; responseCx < responseList[0].Count; responseCx++)
                {
                    string api = responseList[0][responseCx];
                    string val = responseList[1][responseCx];

                    // Only these names are copied back, e.g. GroId, GroLastUpdateTime and
                    // GroLastUpdateUser; EndsWith("Id") also matches foreign keys such as
                    // GroUniId, and other returned names leave local values untouched.
                    if (api.EndsWith("LastUpdateTime") || api.EndsWith("LastUpdateUser") || api.EndsWith("Id"))
                    {
                        propertyInfo = myType.GetProperty(api);

                        if (propertyInfo != null)
                        {
                            // Nullable properties are converted to their inner type, so
                            // GrmLastViewDateTime is parsed as a DateTime.
                            object data = val == "∅" ? null : ConvertExact(val, Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType);

                            propertyInfo.SetValue(this, data, null);
                        }
                    }
                }
            }

            catch (Exception)
            {
                propertyInfo = null;

                this.ErrorMessage = "Base Update processing error.";

                return false;
            }

            return true;

        }   // UpIn

        public async Task<bool> Delete()
        {
            return await this.Obtain("Delete");
        }

        public async Task<bool> Fetch()
        {
            return await this.Obtain("Fetch");
        }

        public async Task<bool> Access()
        {
            return await this.Obtain("Access");
        }

        /// <summary>
        /// Sends the SelectKey properties with verb Select, e.g. AutName and AutPasswordXam on
        /// AuthUser, and fills this object from the reply.
        /// </summary>
        public async Task<bool> Login()
        {
            return await this.Obtain("Select");
        }

        /// <summary>
        /// Sends only the identity row plus TableName and the verb Ping, without a token refresh;
        /// success means the server replied without an error.
        /// </summary>
        public async Task<bool> Ping()
        {
            ErrorMessage = string.Empty;

            try
            {
                List<List<string>> requestList = this.InitList();
                List<string> request0 = new List<string>();
                List<string> request1 = new List<string>();

                request0.Add(this.TableName);
                request1.Add("Ping");

                requestList.Add(request0);
                requestList.Add(request1);

                List<List<string>> responseList = new List<List<string>>();

                string containsError = await this.SendRowsToServer(requestList, responseList);

                if (containsError != string.Empty)
                {
                    this.ErrorMessage = containsError;
                    return false;
                }
            }
            catch (Exception exc)
            {
                this.ErrorMessage = exc.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shared body of Delete, Fetch, Access and Login: it sends the non-null, key-marked,
        /// prefixed properties, then, except for Delete, writes each returned field whose name
        /// matches a property back onto this object.
        /// </summary>
        private async Task<bool> Obtain(string verb)
        {
            if (!await DynamicRefreshToken())
            {
                return false;
            }

            ErrorMessage = string.Empty;
            PropertyInfo propertyInfo = null;
            try
            {
                List<List<string>> requestList = this.InitList();
                List<string> fieldNames = new List<string>();
                List<string> fieldValues = new List<string>();

                fieldNames.Add(this.TableName);
                fieldValues.Add(verb);

               Type myType = Type.GetType(modelNameSpace + "." + this.TableName);
 
                PropertyInfo[] myPropertyInfo = myType.GetProperties();

                // Select uses SelectKey; every other verb uses FetchKey.
                Type attribute = verb == "Select" ? typeof(SelectKey) : typeof(FetchKey);

                for (int cx = 0; cx < myPropertyInfo.Length; cx++)
                {
                    propertyInfo = myPropertyInfo[cx];


                    if ((propertyInfo.Name.StartsWith(TablePrefix)))
                    {



                        // Value types are never null, so an int key such as GroId = 0 is still
                        // sent.
                        if (propertyInfo.GetValue(this) != null 
                            && Attribute.IsDefined(propertyInfo, attribute)
                            )
                        {
                            fieldNames.Add(propertyInfo.Name);
                            // Only an exact DateTime key gets the AM/PM text; a DateTime? key has
                            // the type name Nullable`1 and falls through to ToString.
                            if (propertyInfo.PropertyType.Name == "DateTime")
                            {
                                DateTime dateTime = (DateTime)propertyInfo.GetValue(this);

                                bool afternoon = ((dateTime.Hour) >= 12 ? true : false);

                                if (afternoon)
                                {
                                    dateTime = dateTime.AddHours(-12);
                                }

                                string result = dateTime.ToString(format12HourEnUsDate, System.Globalization.CultureInfo.InvariantCulture);

                                if (afternoon)
                                {
                                    result = result + " PM";
                                }
                                else
                                {
                                    result = result + " AM";
                                }
                                fieldValues.Add(result);
                 
                            }
                            else
                            {
                                fieldValues.Add(propertyInfo.GetValue(this).ToString());
                            }
                        }
                    }

                }

                // Access adds one empty name and one empty value after any keys.
                if (verb == "Access")
                {
                    fieldNames.Add(string.Empty);
                    fieldValues.Add(string.Empty);
                }

                requestList.Add(fieldNames);
                requestList.Add(fieldValues);

                List<List<string>> responseList = new List<List<string>>();

                  string containsError = await SendRowsToServer(requestList, responseList);

                if (containsError != string.Empty)
                {
                    ErrorMessage = containsError;
                    return false;
                }

                // Delete returns before reading the reply, so no property on this object changes.
                if (verb == "Delete")
                {
                    return true;
                }

                Dictionary<string, string> dictionary = new Dictionary<string, string>();

                // Dictionary.Add throws on a duplicate returned name, which lands in the catch
                // with the exception text as ErrorMessage.
                for (int cx = 0; cx < responseList[0].Count; cx++)
                {
                    dictionary.Add(responseList[0][cx], responseList[1][cx]);
                }

              string value = null;

                // Matches every property of the type by exact name, with no prefix check, so
                // returned names such as GrmReadonly on Group are also set.
                for (int cx = 0; cx < myPropertyInfo.Length; cx++)
                {
                    propertyInfo = myPropertyInfo[cx];

                    if (dictionary.TryGetValue(propertyInfo.Name, out value))
                    {
                        if (value == "∅")
                        {
                            propertyInfo.SetValue(this, null, null);
                            continue;
                        }
                        Type nullableType = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;
                        object castedValue;

                        // byte[] is rebuilt from the UTF-16 text that UpIn produced.
                        if (nullableType == typeof(byte[]))
                        {
                            
                            castedValue = Encoding.Unicode.GetBytes(value);

                        }
                        else
                        {
                        
                            // Empty text becomes null instead of going through ConvertExact, which
                            // could not parse an empty date or number.
                            castedValue = value == string.Empty ? null : ConvertExact(value, nullableType);
                        }

                        // An empty MemPhoneEncrypted is kept as an empty string rather than null.
                        if (value == string.Empty && propertyInfo.Name == "MemPhoneEncrypted")
                        {
                            castedValue = string.Empty;
                        }
                        propertyInfo.SetValue(this, castedValue, null);
                       

                    }
                }
            }
 
            catch (Exception exc)
            {
                propertyInfo = null;

                this.ErrorMessage = exc.ToString();

                return false;
            }
            return true;
        }

        /// <summary>
        /// Succeeds only when Query succeeds and returns at least one row; zero rows sets TableName
        /// plus " not found", e.g. "Group not found". Extra rows are not an error.
        /// </summary>
        public async Task<bool> QuerySingle(string filterProperty1, string filterProperty2 = "")
        {
            bool success = await Query(filterProperty1, filterProperty2);

            if (success)
            {
                if (QueryList == null || QueryList.Count == 0)
                {
                    ErrorMessage = TableName + " not found";
                    return false;
                }
            }

            return success;
        }


        /// <summary>
        /// Filters by up to four property names, sending each one that names a non-null property of
        /// this object as its ToString text; names that match no property are ignored, so
        /// Query("GroUniId") sends just that filter.
        /// </summary>
        public async Task<bool> Query(string filterProperty1, string filterProperty2 = "", string filterProperty3 = "", string filterProperty4 = "")
        {

            ErrorMessage = string.Empty;
            if (this.RefreshTokenMethod != null)
            {
                // The refresh is skipped only for the exact pair MemId and MemToken; any other
                // filters refresh first.
                if (filterProperty1 != "MemId" || filterProperty2 != "MemToken")
                {
                    await this.DynamicRefreshToken();

                    // ErrorMessage was cleared above, and DynamicRefreshToken sets it only on
                    // failure, so a non-empty value means the refresh failed.
                    if (this.ErrorMessage != string.Empty)
                    {
                        return false;
                    }
                }
            }


            PropertyInfo propertyInfo = null;
            try
            {
                List<List<string>> requestList = this.InitList();

                List<string> request0 = new List<string>();
                List<string> request1 = new List<string>();

                request0.Add(this.TableName);
                request1.Add("Query");


                Type myType = Type.GetType(modelNameSpace + "." + this.TableName);

                PropertyInfo[] myPropertyInfo = myType.GetProperties();

                for (int cx = 0; cx < myPropertyInfo.Length; cx++)
                {
                    propertyInfo = myPropertyInfo[cx];

                    // There is no prefix check here, so any public property of the type can be a
                    // filter.
                    if ((propertyInfo.Name == filterProperty1) || (propertyInfo.Name == filterProperty2)
                        || (propertyInfo.Name == filterProperty3) || (propertyInfo.Name == filterProperty4))
                    {
                        if (propertyInfo.GetValue(this) != null)
                        {
                            request0.Add(propertyInfo.Name);
                            // DateTime filters are refused by throwing, which the catch turns into
                            // ErrorMessage and false.
                            if ((Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType) == typeof(DateTime))
                            {
                                throw new ArgumentException();
                            }
                            request1.Add(propertyInfo.GetValue(this).ToString());
                        }
                    }


                }

                requestList.Add(request0);
                requestList.Add(request1);

                List<List<string>> responseList = new List<List<string>>();


                string containsError = await SendRowsToServer(requestList, responseList);

                if (containsError != string.Empty)
                {
                    ErrorMessage = containsError;
                    return false;
                }

                return this.BuildObjectList(responseList, myPropertyInfo, myType);

            }

            catch (Exception exc)
            {
                propertyInfo = null;

                this.ErrorMessage = exc.ToString();

                return false;
            }
        }

        /// <summary>
        /// Runs the named QueryJoins query with one to four integer parameters sent as JoinParm,
        /// JoinParm2, JoinParm3 and JoinParm4; the name row starts with the join name instead of
        /// TableName, but results still come back as instances of this model type.
        /// </summary>
        public async Task<bool> Join(Common.Constants.QueryJoins query, int filterValue, int? filterValue2 = null, int? filterValue3 = null, int? filterValue4 = null)
        {

            if (!await DynamicRefreshToken())
            {
                return false;
            }

            ErrorMessage = string.Empty;
            try
            {
                List<List<string>> requestList = this.InitList();
                List<string> fieldNames = new List<string>();
                List<string> fieldValues = new List<string>();

                fieldNames.Add(query.ToString());
                fieldValues.Add("Query");

               Type myType = Type.GetType(modelNameSpace + "." + this.TableName);

                PropertyInfo[] myPropertyInfo = myType.GetProperties();

                Type intType = typeof(int);

                if (filterValue.GetType() != intType)
                {
                    throw new ArgumentException();
                }

                fieldNames.Add("JoinParm");
                fieldValues.Add(filterValue.ToString());

                // Null optional parameters are left out, and a later non-null one keeps its own
                // name, e.g. only filterValue3 set sends JoinParm and JoinParm3.
                if (filterValue2 != null)
                {
                    if (filterValue2.GetType() != intType)
                    {
                        throw new ArgumentException();
                    }

                    fieldNames.Add("JoinParm2");
                    fieldValues.Add(filterValue2.ToString());
                }

                if (filterValue3 != null)
                {
                    if (filterValue3.GetType() != intType)
                    {
                        throw new ArgumentException();
                    }

                    fieldNames.Add("JoinParm3");
                    fieldValues.Add(filterValue3.ToString());
                }

                if (filterValue4 != null)
                {
                    if (filterValue4.GetType() != intType)
                    {
                        throw new ArgumentException();
                    }

                    fieldNames.Add("JoinParm4");
                    fieldValues.Add(filterValue4.ToString());
                }

                requestList.Add(fieldNames);
                requestList.Add(fieldValues);

                List<List<string>> responseList = new List<List<string>>();

                string containsError = await SendRowsToServer(requestList, responseList);

                if (containsError != string.Empty)
                {
                    this.ErrorMessage = containsError;
                    return false;
                }

                return this.BuildObjectList(responseList, myPropertyInfo, myType);
            }

            catch (Exception exc)
            {
                this.ErrorMessage = exc.ToString();

                return false;
            }
        }

        
        /// <summary>
        /// Treats row 0 of the reply as property names and each later row as one result, so a reply
        /// with one name row and three value rows yields three objects in QueryList.
        /// </summary>
        private bool BuildObjectList(List<List<string>> responseList, PropertyInfo[] myPropertyInfo, Type myType)
        {
            PropertyInfo propertyInfo = null;
            try
            {
            
                this.QueryList = new List<object>();

                // This Member passes this object's id, token and expiration to every new row, and
                // each row also gets the same RefreshTokenMethod, so later calls on a row refresh
                // the same way.
                Member member = new Member(_accessToken);
                member.MemId = MyMemId;
                member.MemLastTokenExpirationTime = _expiration;
                member.MemToken = _accessToken;

                for (int ax = 1; ax < responseList.Count; ax++)
                {

                    // Needs a public (Member, RefreshTokenDelegate) constructor on the model type;
                    // CreateInstance throws otherwise, and the catch reports the error.
                    object instance = Activator.CreateInstance(myType, new object[] { member, null });
                    ((BaseModel)instance).RefreshTokenMethod = this.RefreshTokenMethod;
                    this.QueryList.Add(instance);
                }

                List<PropertyInfo> workingPropertyInfo = new List<PropertyInfo>(myPropertyInfo);

                for (int rc = 0; rc < responseList[0].Count; rc++)
                {
                    // Columns that match no property are skipped; work goes column by column,
                    // converting one property for all rows before the next.
                    propertyInfo = workingPropertyInfo.Find(p => p.Name == responseList[0][rc]);
                    if (propertyInfo != null)
                    {
                        Type nullableType = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;

                        for (int cx = 1; cx < responseList.Count; cx++)
                        {
                            string fieldValue = responseList[cx][rc];
                            if (fieldValue == "∅")
                            {
                                propertyInfo.SetValue(this.QueryList[cx - 1], null, null);
                            }
                            else
                            {
                                // Empty text becomes null, byte[] is rebuilt from UTF-16 text, and
                                // anything else goes through ConvertExact.
                                object castedValue = fieldValue == string.Empty ? null : nullableType == typeof(byte[]) ? Encoding.Unicode.GetBytes(fieldValue) : ConvertExact(fieldValue, nullableType);
                                if (fieldValue == string.Empty && propertyInfo.Name == "MemPhoneEncrypted")
                                {
                                    castedValue = string.Empty;
                                }
                                propertyInfo.SetValue(this.QueryList[cx - 1], castedValue, null);
                            }
                        }

                    }

                }

                // Sorting runs after all values are set, so an override can order by them.
                this.QueryList = SortList(this.QueryList);
            }

            catch (Exception exc)
            {
                propertyInfo = null;

                this.ErrorMessage = exc.ToString();


                return false;
            }

            return true;
        }


        /// <summary>
        /// Derived models can override this to reorder query results; the base returns the list
        /// unchanged.
        /// </summary>
        public virtual List<object> SortList(List<object> queryList)
        {
            return queryList;
        }

        /// <summary>
        /// Starts every request with the identity row, e.g. MyMemId 0 gives ["Identity", token,
        /// "0"].
        /// </summary>
        private List<List<string>> InitList()
        {


            List<List<string>> requestList = new List<List<string>>();
            List<string> request0 = new List<string>();

            request0.Add("Identity");
            request0.Add(this.AccessToken);
            request0.Add(this.MyMemId.ToString());

            requestList.Add(request0);

            return requestList;
        }


        /// <summary>
        /// Returns an empty string after copying the reply rows into responseList, or else error
        /// text. Errors ending in Invalid Access get a restart hint, and exceptions, such as a null
        /// Settings.Current, come back as their text.
        /// </summary>
        private async Task<string> SendRowsToServer(List<List<string>> requestList, List<List<string>> responseList)
        {


            try
            {
                string ipAndPath = Common.Common.Settings.Current.BackEndIp;

                List<List<string>> serviceResponseList = new List<List<string>>();

                string containsError = await CallWebService(ipAndPath, requestList, serviceResponseList);
                if (containsError == string.Empty)
                {
                    foreach (List<string> rowList in serviceResponseList)
                    {
                        responseList.Add(rowList);
                    }
                }
                else
                {
                    if (containsError.EndsWith("Invalid Access"))
                    {
                        containsError += "; Please exit and restart JalsaLor";
                    }
                }
                return containsError;
            }
            catch (Exception exc)
            {
                return exc.ToString();
            }
        }



        /// <summary>
        /// Sends the rows and retries only on ServiceUnavailable, up to unavailableTries attempts
        /// with 100 ms pauses; a null response from PostAsync counts as unavailable at once, with
        /// no further tries.
        /// </summary>
        private async Task<string> CallWebService(string ipAddress, List<List<string>> requestList, List<List<string>> responseList)
        {
            

            HttpResponseMessage response = null;
            try
            {
                for (int tries = 1; ; tries++)
                {
                    // Serializes the rows as a JSON array of string arrays, e.g.
                    // [["Identity","t","7"],["Group","GroId"],["Fetch","5"]].
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<List<string>>));
                    MemoryStream memoryStream = new MemoryStream();
                    ser.WriteObject(memoryStream, requestList);
                    memoryStream.Position = 0;
                    byte[] buffer = new byte[memoryStream.Length];
                    memoryStream.Read(buffer, 0, (int)memoryStream.Length);
                    StringContent mycontent = new StringContent(Encoding.UTF8.GetString(buffer, 0, (int)memoryStream.Length), System.Text.Encoding.UTF8, "application/json");

                    response = await PostAsync(ipAddress, mycontent);

                    if (response == null)
                    {
                        response = new HttpResponseMessage(System.Net.HttpStatusCode.ServiceUnavailable);
                        break;
                    }
                    if (response.StatusCode != System.Net.HttpStatusCode.ServiceUnavailable || tries == unavailableTries)
                    {
                        break;
                    }
                    await Task.Delay(100);
                }

                // When retries run out, the refresh delegate is called with empty arguments only
                // to test connectivity: a null reply reports no internet, and anything else
                // reports the server as unavailable.
                if (response.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    if (RefreshTokenMethod == null)
                    {
                        return "JalsaLor server is currently unavailable, please try later";
                    }
                    var newToken = await this.RefreshTokenMethod(0, string.Empty, DateTime.MinValue);
                    if (newToken == null)
                    {
                        return "Internet is currently unavailable, please try later";
                    }
                    return "JalsaLor server is currently unavailable, please try later";
                }
                if (!response.IsSuccessStatusCode)
                {
                    return "Request failed: " + response.ReasonPhrase;
                }
          
                DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(List<List<string>>));
                List<List<string>> deserializedData = (List<List<string>>)deserializer.ReadObject(await response.Content.ReadAsStreamAsync());

                // A reply of exactly one row with one cell is taken as a server error message, and
                // the refused-connection text is turned into the unavailable message.
                if (deserializedData.Count == 1 && deserializedData[0].Count == 1 && deserializedData[0][0].Contains("No connection could be made because the target machine actively refused it"))
                {
                    return "JalsaLor server is currently unavailable, please try later";
                }

                if (deserializedData.Count == 1 && deserializedData[0].Count == 1)
                {
                    return "Request failed: " + deserializedData[0][0];
                }
                foreach (List<string> oneRow in deserializedData)
                {
                    responseList.Add(oneRow);
                }

                return string.Empty;

            }
            catch (Exception exc)
            {
                // A canceled-task message is reported as a back-end timeout; any other exception
                // returns its full text.
                if (exc.Message.Contains("task was canceled"))
                {
                    return "Back-end server timed out.";
                }


                
                return exc.ToString();
            }

        }//CallWebService


        /// <summary>
        /// Addresses containing Mobile are sent with POST, and any failure there returns null,
        /// which CallWebService treats as unavailable. Other addresses use PUT; an exception there
        /// becomes a RequestTimeout response when its message mentions Timeout and a RedirectMethod
        /// response otherwise, which CallWebService reports as "Request failed" with its reason
        /// phrase.
        /// </summary>
        public async Task<HttpResponseMessage> PostAsync(string ipAddress, StringContent mycontent)
        {
            try
            {
                HttpResponseMessage response = null;

                // The Accept header is added to the shared client once; later calls see a non-zero
                // count and skip it.
                if (BaseModel._httpClient.DefaultRequestHeaders.Accept.Count == 0)
                {
                    BaseModel._httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                }

                if (ipAddress.Contains("Mobile"))
                {
                    try
                    {
                        response = await BaseModel._httpClient.PostAsync(ipAddress, mycontent).ConfigureAwait(false);
                    }
                    catch
                    {
                        return null;
                    }
                }
                else
                {
                    response = await BaseModel._httpClient.PutAsync(ipAddress, mycontent).ConfigureAwait(false);
                }

                return response;

            }
            catch (Exception exc)
            {
                if (exc.Message.Contains("Timeout"))
                {
                    return new HttpResponseMessage(HttpStatusCode.RequestTimeout);
                }
                else
                {
                    return new HttpResponseMessage(HttpStatusCode.RedirectMethod);
                }
            }

        }//PostAsync



        /// <summary>
        /// Parses wire text back into unnulledType: dates from the 12-hour AM/PM form, decimals
        /// with a period separator, and everything else by Convert.ChangeType, which uses the
        /// current culture.
        /// </summary>
        internal static Object ConvertExact(string oneValue, Type unnulledType)
        {
            if (unnulledType == typeof(DateTime))
            {
                bool afternoon = (oneValue.Contains("PM") ? true : false);

                DateTime dateTime = DateTime.ParseExact(oneValue.Replace(" AM", "").Replace(" PM", ""), format12HourEnUsDate, System.Globalization.CultureInfo.InvariantCulture);

                // Hour 12 maps to 0 and PM then adds 12: "12:05:00 AM" gives 00:05, "12:05:00 PM"
                // gives 12:05 and "3:30:00 PM" gives 15:30.
                if (dateTime.Hour == 12)
                {
                    dateTime = dateTime.AddHours(-12);
                }

                if (afternoon)
                {
                    dateTime = dateTime.AddHours(12);
                }

                return dateTime;

            }

            if (unnulledType == typeof(decimal))
            {
                return decimal.Parse(oneValue, nfiCost);
            }

            return Convert.ChangeType(oneValue, unnulledType);
        }


    }
}
