/*
 * Imports the unit's members from an adults CSV and a youth CSV and saves the changes in two
 * steps: Preview, then Process. Both commands call BuildPlan, which reads the chosen files and
 * matches each row to the unit's members by kind and name. A matched row is updated with the
 * changed fields and an unmatched row becomes a new member. Each youth row also lists its parents,
 * matched by name to adults. Process writes the members in plan order, adults first, then inserts
 * the missing youth–parent links and marks the member names as changed. AllowProcess turns true
 * only after a preview has completed and turns false again whenever a file or the chat master
 * choice changes.
 */
using System.Globalization;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using JalsaLor.Maui.Helpers;
using JalsaLor.Maui.Model;
using JalsaLor.Maui.Resources.Translations;
using JalsaLor.Maui.Services;
using JalsaLor.Maui.View;
using JalsaLor.Models;

namespace JalsaLor.Maui.ViewModel;

/// <summary>
/// Import of the unit's adults and youth from Scoutbook CSV files: members are matched by name
/// (adults with adults, youth with youth), added or updated; the parents named in the youth file
/// are linked to their youth (YouthParent); imported adults become chat masters as chosen.
/// </summary>
public partial class ImportViewModel : BaseViewModel
{
    [ObservableProperty]
    private string _adultFile;

    [ObservableProperty]
    private string _youthFile;

    [ObservableProperty]
    private string _selectedCm;

    [ObservableProperty]
    private bool _allowPreview;

    [ObservableProperty]
    private bool _allowProcess;

    /// <summary>
    /// The picked files are kept so that Preview and Process can read them again; AdultFile and
    /// YouthFile hold only the file names shown on the page.
    /// </summary>
    private FileResult _adultFileResult;
    private FileResult _youthFileResult;

    private readonly JalsaLorService _jalsaLorService;
    private readonly Info _info;

    /// <summary>
    /// The CSV filter for the picker on each platform: a file extension on Windows, a type
    /// identifier on Apple platforms and MIME types on Android.
    /// </summary>
    private static readonly FilePickerFileType CsvFileType = new FilePickerFileType(
        new Dictionary<DevicePlatform, IEnumerable<string>>
        {
            { DevicePlatform.WinUI, new[] { ".csv" } },
            { DevicePlatform.MacCatalyst, new[] { "public.comma-separated-values-text" } },
            { DevicePlatform.iOS, new[] { "public.comma-separated-values-text" } },
            { DevicePlatform.Android, new[] { "text/csv", "text/comma-separated-values" } }
        });

    public ImportViewModel(JalsaLorService jalsaLorService, Info info)
    {
        Title = AppResources.Import;
        _jalsaLorService = jalsaLorService;
        _info = info;
    }

    /// <summary>
    /// A new chat master choice needs a new preview
    /// </summary>
    partial void OnSelectedCmChanged(string value)
    {
        AllowProcess = false;
    }

    /// <summary>
    /// What the files must hold
    /// </summary>
    [RelayCommand]
    private async Task ImportInfo()
    {
        await Shell.Current.DisplayAlert(AppResources.ScoutbookCsvFile, AppResources.ImportInfo, AppResources.OK);
    }

    [RelayCommand]
    private async Task SelectAdultsFile()
    {
        FileResult file = await PickCsvFile(AppResources.SelectAdultsCsvFile);
        // A cancelled or failed pick returns null and keeps the file chosen before.
        if (file == null)
        {
            return;
        }
        _adultFileResult = file;
        AdultFile = file.FileName;
        FilesChanged();
    }

    [RelayCommand]
    private async Task SelectYouthFile()
    {
        FileResult file = await PickCsvFile(AppResources.SelectYouthCsvFile);
        if (file == null)
        {
            return;
        }
        _youthFileResult = file;
        YouthFile = file.FileName;
        FilesChanged();
    }

    private async Task<FileResult> PickCsvFile(string pickerTitle)
    {
        try
        {
            return await FilePicker.Default.PickAsync(new PickOptions { PickerTitle = pickerTitle, FileTypes = CsvFileType });
        }
        catch (Exception ex)
        {
            _jalsaLorService.LogToServer(ex.Message);
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.Message, AppResources.OK);
            return null;
        }
    }

    private void FilesChanged()
    {
        // Preview needs at least one file; either file may be imported alone.
        AllowPreview = _adultFileResult != null || _youthFileResult != null;
        AllowProcess = false;
    }

    /// <summary>
    /// Show what processing the files would change; processing is offered once the files read well
    /// </summary>
    [RelayCommand]
    private async Task Preview()
    {
        if (IsBusy)
        {
            return;
        }
        try
        {
            IsBusy = true;
            // Process is switched off until this preview reaches its end, so an error or an
            // unreadable file leaves it off.
            AllowProcess = false;
            List<ImportRow> plan = await BuildPlan();
            if (plan == null)
            {
                return;
            }

            List<List<string>> popupList = new List<List<string>>
            {
                new List<string> { AppResources.ImportPreview },
                new List<string> { AppResources.Member, AppResources.Change, AppResources.ChatMaster, AppResources.Parents }
            };
            foreach (ImportRow row in plan)
            {
                string change = row.IsNew ? AppResources.Add : AppResources.Update + ": " + string.Join(", ", row.Changes);
                if (!row.IsNew && row.Changes.Count == 0)
                {
                    change = AppResources.NoChange;
                }
                // Parents already linked are left out, and parents found by no adult's name are
                // shown with the not-found text.
                List<string> parents = row.Parents
                    .Where(p => !p.Linked)
                    .Select(p => p.Parent == null ? string.Format(AppResources.ParentNotFound, p.Name) : p.Name)
                    .ToList();
                popupList.Add(new List<string>
                {
                    row.Member.MemFirst + " " + row.Member.MemLast + " (" + (row.Member.MemAdult ? AppResources.Adult : AppResources.Youth) + ")",
                    change,
                    row.Member.MemChatmaster ? AppResources.Yes : string.Empty,
                    string.Join(", ", parents)
                });
            }
            await Shell.Current.CurrentPage.ShowPopupAsync(new PopupPage(popupList));
            // Reached only after the popup has been awaited, so processing is offered once the
            // user has seen the preview.
            AllowProcess = true;
        }
        catch (Exception ex)
        {
            _jalsaLorService.LogToServer(ex.Message);
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.Message, AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Add and update the members of the files in the unit, then link the youth to their parents
    /// </summary>
    [RelayCommand]
    private async Task Process()
    {
        if (IsBusy)
        {
            return;
        }
        try
        {
            IsBusy = true;
            // The plan is built again from the files here rather than reused from the preview, so
            // it reflects the files and chat master choice as they stand now.
            List<ImportRow> plan = await BuildPlan();
            if (plan == null)
            {
                return;
            }

            int added = 0;
            int updated = 0;
            int linked = 0;
            // adults come first in the plan, so that new parents have their MemId before their youth are linked
            foreach (ImportRow row in plan)
            {
                if (row.IsNew)
                {
                    // Processing stops at the first save that fails; members saved before it stay
                    // saved, and no links are made.
                    if (!await row.Member.Insert())
                    {
                        await ShowSaveError(row.Member, row.Member.ErrorMessage);
                        return;
                    }
                    added++;
                }
                else if (row.Changes.Count > 0)
                {
                    if (!await row.Member.Update())
                    {
                        await ShowSaveError(row.Member, row.Member.ErrorMessage);
                        return;
                    }
                    updated++;
                }
            }
            // The links are made in a second pass, after every member is saved. Each link reads
            // link.Parent.MemId at this point, so a parent added in the first pass is used with
            // the id it has after its insert.
            foreach (ImportRow row in plan)
            {
                foreach (ParentLink link in row.Parents.Where(p => p.Parent != null && !p.Linked))
                {
                    YouthParent youthParent = await Info.NewYouthParent(_info);
                    // row.Member.MemId is read after the first pass, so it is also set for youth
                    // added in this import.
                    youthParent.YouMemId = row.Member.MemId;
                    youthParent.YouParentMemId = link.Parent.MemId;
                    if (!await youthParent.Insert())
                    {
                        await ShowSaveError(row.Member, youthParent.ErrorMessage);
                        return;
                    }
                    // Marking the link prevents it from being inserted again if the same row is
                    // handled a second time.
                    link.Linked = true;
                    linked++;
                }
            }

            // the names changed: reload them here and tell the other members' apps
            _info.MyMemberData.MemNameCacheCreated = DateTime.UtcNow.AddDays(-2);
            await _info.SignalrSendTransient("N", string.Empty, 0);

            // The import must be previewed again before it can be processed again.
            AllowProcess = false;
            await Shell.Current.DisplayAlert(AppResources.Import, string.Format(AppResources.ImportDone, added, updated, linked), AppResources.OK);
        }
        catch (Exception ex)
        {
            _jalsaLorService.LogToServer(ex.Message);
            await Shell.Current.DisplayAlert(AppResources.ApplicationError, ex.Message, AppResources.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// The member's name is added to the message both in the server log and in the alert.
    /// </summary>
    private async Task ShowSaveError(Member member, string errorMessage)
    {
        _jalsaLorService.LogToServer(member.MemFirst + " " + member.MemLast + ": " + errorMessage);
        await Shell.Current.DisplayAlert(AppResources.Error, member.MemFirst + " " + member.MemLast + ": " + errorMessage, AppResources.OK);
    }

    /// <summary>
    /// One member of the files: the unit's member to update or the new one to add, with its changes
    /// </summary>
    private class ImportRow
    {
        public Member Member { get; set; }
        public bool IsNew { get; set; }
        /// <summary>
        /// Column names changed on the member, in the order they were set; empty means an existing
        /// member needs no save.
        /// </summary>
        public List<string> Changes { get; } = new List<string>();
        /// <summary>
        /// At most one link per found adult; parents that were not found may appear more than once.
        /// </summary>
        public List<ParentLink> Parents { get; } = new List<ParentLink>();
    }

    /// <summary>
    /// A parent named in the youth file: the adult found by that name, and whether already linked
    /// </summary>
    private class ParentLink
    {
        public string Name { get; set; }
        public Member Parent { get; set; }
        /// <summary>
        /// True when the youth–parent link already exists or was inserted during this Process run.
        /// </summary>
        public bool Linked { get; set; }
    }

    /// <summary>
    /// Read the chosen files and match them with the unit's members; null when a file is in the
    /// wrong form or the unit's members could not be read (the message was shown)
    /// </summary>
    private async Task<List<ImportRow>> BuildPlan()
    {
        List<AdultCsvRecord> adults = new List<AdultCsvRecord>();
        List<YouthCsvRecord> youth = new List<YouthCsvRecord>();
        if (_adultFileResult != null)
        {
            adults = await ReadCsv<AdultCsvRecord>(_adultFileResult);
        }
        // The youth file is read only when the adults file was read or not chosen, so a bad adults
        // file produces one message rather than two.
        if (adults != null && _youthFileResult != null)
        {
            youth = await ReadCsv<YouthCsvRecord>(_youthFileResult);
        }
        if (adults == null || youth == null)
        {
            return null;
        }

        List<Member> unitMembers = await _jalsaLorService.GetUnitMembers();
        if (unitMembers == null)
        {
            return null;
        }
        Dictionary<string, Member> byName = new Dictionary<string, Member>();
        foreach (Member member in unitMembers)
        {
            // When the unit holds two members of the same kind and name, the first one read keeps
            // the key and receives the updates.
            byName.TryAdd(NameKey(member.MemFirst, member.MemLast, member.MemAdult), member);
        }

        // a phone number signs its one member in: it is not given to a second one
        Dictionary<string, Member> phoneOwners = new Dictionary<string, Member>();
        foreach (Member member in unitMembers)
        {
            string digits = Digits(member.MemPhoneEncrypted);
            if (digits.Length > 0)
            {
                phoneOwners.TryAdd(digits, member);
            }
        }

        List<ImportRow> plan = new List<ImportRow>();
        HashSet<string> inFiles = new HashSet<string>();
        // The adults are planned before the youth, so a parent who is new in the adults file is
        // already in byName when the youth's parent names are looked up.
        foreach (AdultCsvRecord record in adults)
        {
            ImportRow row = await MatchRow(record, true, byName, inFiles);
            if (row == null)
            {
                continue;
            }
            SetText(row, "Position", record.Position, () => row.Member.MemPosition, v => row.Member.MemPosition = v);
            SetPhone(row, record.Phone, phoneOwners);
            bool? hasYP = ParseYouthProtection(record.YouthProtection);
            // A blank Youth Protection cell leaves MemHasYP as it is; a value that can be read
            // sets it to true or false.
            if (hasYP != null && hasYP != row.Member.MemHasYP)
            {
                row.Member.MemHasYP = (bool)hasYP;
                row.Changes.Add("Youth Protection");
            }
            // The choice is checked after the position and Youth Protection have been set above,
            // so it uses the values from the file. It can only make an adult a chat master and
            // never removes that status.
            if (IsChatMasterChoice(row.Member) && !row.Member.MemChatmaster)
            {
                row.Member.MemChatmaster = true;
                row.Changes.Add(AppResources.ChatMaster);
            }
            plan.Add(row);
        }

        foreach (YouthCsvRecord record in youth)
        {
            ImportRow row = await MatchRow(record, false, byName, inFiles);
            if (row == null)
            {
                continue;
            }
            SetText(row, "Patrol", record.Patrol, () => row.Member.MemPatrol, v => row.Member.MemPatrol = v);

            List<int> linkedParents = new List<int>();
            // A new youth has no links yet; for an existing youth, the parent ids already linked
            // are read so that they are not linked again.
            if (!row.IsNew)
            {
                YouthParent youthParent = await Info.NewYouthParent(_info);
                youthParent.YouMemId = row.Member.MemId;
                if (!await youthParent.Query("YouMemId"))
                {
                    await Shell.Current.DisplayAlert(AppResources.FetchError, youthParent.ErrorMessage, AppResources.OK);
                    return null;
                }
                linkedParents = youthParent.QueryList.Select(y => ((YouthParent)y).YouParentMemId).ToList();
            }
            foreach (string parentName in new[] { record.Parent1, record.Parent2 })
            {
                if (string.IsNullOrWhiteSpace(parentName))
                {
                    continue;
                }
                // "First Last", where either may hold spaces
                string[] names = parentName.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                Member parent = null;
                // Each split between first and last name is tried in turn until an adult matches.
                // For "Mary Ann Smith" the tries are "Mary"/"Ann Smith" and then "Mary
                // Ann"/"Smith". A one-word name is never tried and ends as not found.
                for (int split = 1; split < names.Length && parent == null; split++)
                {
                    byName.TryGetValue(NameKey(string.Join(" ", names.Take(split)), string.Join(" ", names.Skip(split)), true), out parent);
                }
                // If both parent columns name the same found adult, that adult is kept once.
                if (parent != null && row.Parents.Any(p => p.Parent == parent))
                {
                    continue;
                }
                row.Parents.Add(new ParentLink
                {
                    Name = parentName.Trim(),
                    Parent = parent,
                    Linked = parent != null && !row.IsNew && linkedParents.Contains(parent.MemId)
                });
            }
            plan.Add(row);
        }
        return plan;
    }

    /// <summary>
    /// The unit's member of that name, or a new member of the unit; null for a row without a name or
    /// a name already met in the files. Sets the columns that all members have.
    /// </summary>
    private async Task<ImportRow> MatchRow(MemberCsvRecord record, bool adult, Dictionary<string, Member> byName, HashSet<string> inFiles)
    {
        // The names are trimmed before both the blank check and the key, so the same name with
        // stray spaces still matches.
        string first = record.FirstName?.Trim();
        string last = record.LastName?.Trim();
        if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(last))
        {
            return null;
        }
        string key = NameKey(first, last, adult);
        // A second row with the same kind and name is skipped. An adult and a youth with the same
        // name have different keys, so both are kept.
        if (!inFiles.Add(key))
        {
            return null;
        }

        ImportRow row = new ImportRow();
        if (byName.TryGetValue(key, out Member existing))
        {
            row.Member = existing;
        }
        else
        {
            row.IsNew = true;
            row.Member = await Info.NewMember(_info);
            row.Member.MemFirst = first;
            row.Member.MemLast = last;
            row.Member.MemAdult = adult;
            row.Member.MemUniId = _info.MyMemberData.MyUnit.UniId;
            // The new member is added to the lookup, so a later youth row can name this adult as a
            // parent.
            byName.Add(key, row.Member);
        }
        Member member = row.Member;

        SetText(row, "Email", record.Email, () => member.MemEmail, v => member.MemEmail = v);
        SetText(row, "Address", record.Address, () => member.MemAddress, v => member.MemAddress = v);
        SetText(row, "City", record.City, () => member.MemCity, v => member.MemCity = v);
        SetText(row, "State", record.State, () => member.MemState, v => member.MemState = v);
        SetText(row, "Zip", record.Zip, () => member.MemZip, v => member.MemZip = v);

        // The date is read with invariant culture and only its day is compared and stored; a blank
        // or unreadable cell leaves the birth date unchanged.
        if (DateTime.TryParse(record.Birthdate, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime birthDate)
            && birthDate.Date != member.MemBirthDate)
        {
            member.MemBirthDate = birthDate.Date;
            row.Changes.Add("Birthdate");
        }

        Member.Gender? gender = ParseGender(record.Gender);
        if (gender != null && gender != member.MemGenderValue)
        {
            member.MemGenderValue = gender;
            row.Changes.Add("Gender");
        }
        return row;
    }

    /// <summary>
    /// An adult's phone number (the youth's are entered by their parents in Family Information)
    /// </summary>
    private static void SetPhone(ImportRow row, string phone, Dictionary<string, Member> phoneOwners)
    {
        string digits = Digits(phone);
        // A phone number is skipped when it has no digits, when it has the same digits as the
        // member's current number, or when another member already has those digits.
        if (digits.Length == 0 || digits == Digits(row.Member.MemPhoneEncrypted)
            || (phoneOwners.TryGetValue(digits, out Member owner) && owner != row.Member))
        {
            return;
        }
        // The trimmed text is stored as typed and the hash is taken from its digits; the index is
        // then updated so a later row cannot claim the same number.
        row.Member.MemPhoneEncrypted = phone.Trim();
        row.Member.MemPhoneIndex = Shared.ComputePhoneHash(digits);
        phoneOwners[digits] = row.Member;
        row.Changes.Add("Phone");
    }

    private static string Digits(string phone)
    {
        return new string((phone ?? string.Empty).Where(char.IsDigit).ToArray());
    }

    private static string NameKey(string first, string last, bool adult)
    {
        // The key includes the kind, so adults and youth are matched separately; case and
        // surrounding spaces do not matter. For example, ("  mary ", "Smith", true) gives
        // "A|MARY|SMITH".
        return (adult ? "A|" : "Y|") + (first ?? string.Empty).Trim().ToUpperInvariant() + "|" + (last ?? string.Empty).Trim().ToUpperInvariant();
    }

    /// <summary>
    /// A column's value replaces the member's when the file has one and it differs
    /// </summary>
    private static void SetText(ImportRow row, string column, string value, Func<string> get, Action<string> set)
    {
        // A blank cell never clears a value. The comparison with the trimmed text is
        // case-sensitive, so a change only in case counts as a change.
        if (string.IsNullOrWhiteSpace(value) || get() == value.Trim())
        {
            return;
        }
        set(value.Trim());
        row.Changes.Add(column);
    }

    private static Member.Gender? ParseGender(string value)
    {
        string gender = value?.Trim().ToUpperInvariant();
        if (string.IsNullOrEmpty(gender))
        {
            return null;
        }
        if (gender == "F" || gender == "FEMALE")
        {
            return Member.Gender.Female;
        }
        if (gender == "M" || gender == "MALE")
        {
            return Member.Gender.Male;
        }
        // Any other value that is not blank counts as Other; a blank value leaves the gender
        // unchanged.
        return Member.Gender.Other;
    }

    /// <summary>
    /// Youth Protection training: Yes (Y, True, X) or an expiry date still to come; null when the file says nothing
    /// </summary>
    private static bool? ParseYouthProtection(string value)
    {
        string text = value?.Trim();
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }
        // A date is tried first: a date from today onward means trained and an earlier date means
        // not trained. For other text, only the four listed words mean trained, so "No" gives
        // false.
        if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime expires))
        {
            return expires.Date >= DateTime.Today;
        }
        return new[] { "YES", "Y", "TRUE", "X" }.Contains(text.ToUpperInvariant());
    }

    /// <summary>
    /// Whether the chat master choice (CmPicker) makes this imported adult a chat master
    /// </summary>
    private bool IsChatMasterChoice(Member adult)
    {
        bool hasPosition = !string.IsNullOrWhiteSpace(adult.MemPosition);
        // SelectedCm is compared with the display strings of the choices; a null value or any
        // other value gives false, the same as the none choice.
        if (SelectedCm == AppResources.CmAllAdults)
        {
            return true;
        }
        if (SelectedCm == AppResources.CmAllPositions)
        {
            return hasPosition;
        }
        if (SelectedCm == AppResources.CmAllYP)
        {
            return adult.MemHasYP;
        }
        if (SelectedCm == AppResources.CmAllPositionsYP)
        {
            return hasPosition && adult.MemHasYP;
        }
        return false;   // CmNone
    }

    /// <summary>
    /// The records of a CSV file; null, after the page's message, when the file is not in that form
    /// </summary>
    private static async Task<List<T>> ReadCsv<T>(FileResult file)
    {
        CsvConfiguration configuration = new CsvConfiguration(CultureInfo.InvariantCulture)
        {
            PrepareHeaderForMatch = args => args.Header.Trim().ToUpperInvariant(),
            MissingFieldFound = null
        };
        try
        {
            using StreamReader reader = new StreamReader(file.FullPath);
            using CsvReader csv = new CsvReader(reader, configuration);
            // The records are listed inside the try, so reading errors are caught here; a missing
            // required name header also ends here with the message.
            List<T> records = csv.GetRecords<T>().ToList();
            // A file that can be read but has no records gets the same not-a-Scoutbook-file
            // message as one that cannot be read.
            if (records.Count > 0)
            {
                return records;
            }
        }
        catch (CsvHelperException)
        {
        }
        await Shell.Current.DisplayAlert(AppResources.ScoutbookCsvFile, string.Format(AppResources.NotAScoutbookCsvFile, file.FileName), AppResources.OK);
        return null;
    }
}

/// <summary>
/// The columns that the adults and the youth files of a Scoutbook-like export both have
/// </summary>
public class MemberCsvRecord
{
    /// <summary>
    /// First Name and Last Name are the only columns without [Optional], so a file without them is
    /// rejected when read.
    /// </summary>
    [Name("First Name")] public string FirstName { get; set; }
    [Name("Last Name")] public string LastName { get; set; }
    [Name("Email")] [Optional] public string Email { get; set; }
    [Name("Address")] [Optional] public string Address { get; set; }
    [Name("City")] [Optional] public string City { get; set; }
    [Name("State")] [Optional] public string State { get; set; }
    [Name("Zip")] [Optional] public string Zip { get; set; }
    [Name("Birthdate")] [Optional] public string Birthdate { get; set; }
    [Name("Gender")] [Optional] public string Gender { get; set; }
}

/// <summary>
/// A row of the adults file
/// </summary>
public class AdultCsvRecord : MemberCsvRecord
{
    [Name("Phone")] [Optional] public string Phone { get; set; }
    [Name("Position")] [Optional] public string Position { get; set; }
    [Name("Youth Protection")] [Optional] public string YouthProtection { get; set; }
}

/// <summary>
/// A row of the youth file; each parent by first and last name
/// </summary>
public class YouthCsvRecord : MemberCsvRecord
{
    [Name("Patrol")] [Optional] public string Patrol { get; set; }
    /// <summary>
    /// Each parent column holds a full name such as "Mary Ann Smith", which BuildPlan splits into
    /// first and last name in every possible way.
    /// </summary>
    [Name("Parent 1")] [Optional] public string Parent1 { get; set; }
    [Name("Parent 2")] [Optional] public string Parent2 { get; set; }
}
