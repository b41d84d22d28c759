/*
 * Code-behind for a WPF window that keeps a vehicle list, plans fuel budgets over chosen working
 * dates, stores each calculation in a history, and shows the total in euros or dollars from a
 * typed exchange rate. Vehicles, records and currency settings are read through the data store in
 * the constructor, kept in memory lists, and written back whole after every change. The vehicle
 * combo box drives the plan form: choosing a vehicle refills the dates, shift inputs and result
 * from that vehicle's newest record, or from defaults if it has none. The flags _isInitialized,
 * _isRestoringPlan and _isLoadingCurrencySettings make event handlers skip their work while code,
 * not the user, is setting controls.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AracYakit.Models;
using AracYakit.Services;
using Microsoft.Win32;

namespace AracYakit;

public partial class MainWindow : Window
{
    /// <summary>
    /// Every load and save goes through this one store instance; each save writes the whole list
    /// passed to it.
    /// </summary>
    private readonly JsonDataStore _dataStore = new();
    /// <summary>
    /// Turkish culture used to parse and format the typed numbers, so a comma is the decimal
    /// separator in text boxes.
    /// </summary>
    private readonly CultureInfo _culture = CultureInfo.GetCultureInfo("tr-TR");
    /// <summary>
    /// Bound once in the constructor as the source of DatesItemsControl, so it is cleared and
    /// refilled in place rather than replaced.
    /// </summary>
    private readonly ObservableCollection<SelectableDate> _selectableDates = new();

    /// <summary>
    /// Replaced by LoadCurrencySettings and then updated in place by SaveCurrencySettings, which
    /// holds one stored rate per currency.
    /// </summary>
    private AppSettings _settings = new();

    private List<Vehicle> _vehicles = new();
    private List<CalculationRecord> _records = new();
    /// <summary>
    /// Id of the vehicle shown in the edit form; null means the form describes a new vehicle that
    /// Save will add.
    /// </summary>
    private Guid? _editingVehicleId;
    /// <summary>
    /// Result of the last calculation or restored plan; reset to null whenever dates or vehicle
    /// change so a stale result is not converted to foreign currency.
    /// </summary>
    private CalculationResult? _lastResult;
    /// <summary>
    /// Stays false until the constructor has loaded data, so selection and text events raised while
    /// controls are first filled do nothing.
    /// </summary>
    private bool _isInitialized;
    /// <summary>
    /// Set during RestoreLastPlanForVehicle so that changing pickers and weekday boxes one by one
    /// does not regenerate dates at each step.
    /// </summary>
    private bool _isRestoringPlan;
    /// <summary>
    /// Set while the code itself writes the exchange rate box, so TextChanged does not save that
    /// value back as a user edit.
    /// </summary>
    private bool _isLoadingCurrencySettings;

    public MainWindow()
    {
        InitializeComponent();
        // These defaults fire DateRangeChanged, but _isInitialized is still false so no dates are
        // generated yet.
        StartDatePicker.SelectedDate = DateTime.Today;
        EndDatePicker.SelectedDate = DateTime.Today.AddDays(30);
        DatesItemsControl.ItemsSource = _selectableDates;

        // If a load throws, the warning is shown and the window still opens with whichever lists
        // were filled before the failure, possibly both empty.
        try
        {
            _vehicles = _dataStore.LoadVehicles();
            _records = _dataStore.LoadRecords().OrderByDescending(record => record.CreatedAt).ToList();
            RepairLegacyRecordVehicleLinks();
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Veri Okuma Hatası", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        // Selecting the first vehicle here raises VehicleComboBox_SelectionChanged, which does not
        // restore a plan because _isInitialized is false; that is done just below once the flag is
        // set.
        RefreshVehicleSources();
        RefreshRecords();
        LoadCurrencySettings();
        _isInitialized = true;

        if (VehicleComboBox.SelectedItem is Vehicle selectedVehicle)
        {
            RestoreLastPlanForVehicle(selectedVehicle);
        }
        else
        {
            GenerateDates();
        }
    }

    /// <summary>
    /// Points each record's VehicleId at the vehicle whose chassis number matches,
    /// case-insensitively, so records keep pointing at a vehicle after it is deleted and registered
    /// again with a new Id. Records with no matching vehicle are left alone, and the file is
    /// rewritten only if at least one link changed.
    /// </summary>
    private void RepairLegacyRecordVehicleLinks()
    {
        var changed = false;
        foreach (var record in _records)
        {
            var vehicle = _vehicles.FirstOrDefault(vehicle => vehicle.ChassisNumber.Equals(record.ChassisNumber, StringComparison.OrdinalIgnoreCase));
            if (vehicle is not null && record.VehicleId != vehicle.Id)
            {
                record.VehicleId = vehicle.Id;
                changed = true;
            }
        }

        if (changed)
        {
            _dataStore.SaveRecords(_records);
        }
    }

    /// <summary>
    /// The lists are plain List instances, so setting ItemsSource to null and back forces both
    /// controls to re-read them. Selection is kept by Id; if the previously selected vehicle is
    /// gone, FirstOrDefault gives null and the combo box ends up with nothing selected, while index
    /// 0 is picked only when nothing was selected before.
    /// </summary>
    private void RefreshVehicleSources()
    {
        var selectedId = (VehicleComboBox.SelectedItem as Vehicle)?.Id;
        VehiclesGrid.ItemsSource = null;
        VehiclesGrid.ItemsSource = _vehicles.OrderBy(v => v.Plate).ThenBy(v => v.ChassisNumber);
        VehicleComboBox.ItemsSource = null;
        VehicleComboBox.ItemsSource = _vehicles.OrderBy(v => v.Plate).ThenBy(v => v.ChassisNumber);

        if (selectedId is not null)
        {
            VehicleComboBox.SelectedItem = _vehicles.FirstOrDefault(v => v.Id == selectedId.Value);
        }
        else if (_vehicles.Count > 0)
        {
            VehicleComboBox.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Rebinds the history grid newest first; the same null-then-assign step as for vehicles makes
    /// the grid pick up inserts and removals.
    /// </summary>
    private void RefreshRecords()
    {
        RecordsGrid.ItemsSource = null;
        RecordsGrid.ItemsSource = _records.OrderByDescending(record => record.CreatedAt);
    }

    private void SaveVehicle_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Upper-casing with the Turkish culture maps "i" to "İ", and the duplicate check below
            // compares ordinal-ignore-case, so entered chassis numbers are compared after this
            // conversion.
            var chassis = ChassisTextBox.Text.Trim().ToUpper(_culture);
            if (string.IsNullOrWhiteSpace(chassis))
            {
                throw new ArgumentException("Şase numarası zorunludur.");
            }

            var consumption = ParsePositiveDecimal(ConsumptionTextBox.Text, "Ortalama tüketim");
            // The vehicle being edited is excluded, so saving it again with its own chassis number
            // is not reported as a duplicate.
            if (_vehicles.Any(v => v.Id != _editingVehicleId && v.ChassisNumber.Equals(chassis, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ArgumentException("Bu şase numarasıyla kayıtlı başka bir araç var.");
            }

            // In edit mode the existing instance is changed in place, so the grids show the new
            // values after the rebind.
            var vehicle = _editingVehicleId is null
                ? new Vehicle()
                : _vehicles.First(v => v.Id == _editingVehicleId.Value);

            vehicle.ChassisNumber = chassis;
            vehicle.Plate = PlateTextBox.Text.Trim().ToUpper(_culture);
            vehicle.Brand = BrandTextBox.Text.Trim();
            vehicle.Model = ModelTextBox.Text.Trim();
            vehicle.FuelType = GetSelectedFuelType();
            vehicle.ConsumptionPer100Km = consumption;
            vehicle.Notes = NotesTextBox.Text.Trim();

            // Only new vehicles are added; an edited one is already in the list.
            if (_editingVehicleId is null)
            {
                _vehicles.Add(vehicle);
            }

            _dataStore.SaveVehicles(_vehicles);
            // From here on the form is in edit mode for this vehicle, so pressing Save again
            // updates it instead of adding a second copy.
            _editingVehicleId = vehicle.Id;
            RefreshVehicleSources();
            VehiclesGrid.SelectedItem = vehicle;
            VehicleComboBox.SelectedItem = vehicle;
            SetStatus("Araç kaydedildi.");
        }
        catch (Exception ex)
        {
            ShowInputError(ex.Message);
        }
    }

    /// <summary>
    /// A null selection, as set by ClearVehicle_Click, returns early and leaves the form and
    /// _editingVehicleId as they are.
    /// </summary>
    private void VehiclesGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (VehiclesGrid.SelectedItem is not Vehicle vehicle)
        {
            return;
        }

        _editingVehicleId = vehicle.Id;
        ChassisTextBox.Text = vehicle.ChassisNumber;
        PlateTextBox.Text = vehicle.Plate;
        BrandTextBox.Text = vehicle.Brand;
        ModelTextBox.Text = vehicle.Model;
        // Formatted with the Turkish culture, e.g. 8.5 becomes "8,5", which ParseDecimal reads
        // back unchanged on save.
        ConsumptionTextBox.Text = vehicle.ConsumptionPer100Km.ToString("0.##", _culture);
        NotesTextBox.Text = vehicle.Notes;
        SelectFuelType(vehicle.FuelType);
    }

    /// <summary>
    /// Returns the form to new-vehicle mode; the fuel type falls back to the first combo item.
    /// </summary>
    private void ClearVehicle_Click(object sender, RoutedEventArgs e)
    {
        _editingVehicleId = null;
        VehiclesGrid.SelectedItem = null;
        ChassisTextBox.Clear();
        PlateTextBox.Clear();
        BrandTextBox.Clear();
        ModelTextBox.Clear();
        ConsumptionTextBox.Clear();
        NotesTextBox.Clear();
        FuelTypeComboBox.SelectedIndex = 0;
        ChassisTextBox.Focus();
    }

    private void DeleteVehicle_Click(object sender, RoutedEventArgs e)
    {
        if (_editingVehicleId is null)
        {
            ShowInputError("Silmek için listeden bir araç seçin.");
            return;
        }

        var vehicle = _vehicles.First(v => v.Id == _editingVehicleId.Value);
        if (MessageBox.Show($"{vehicle.DisplayName} silinsin mi?", "Araç Sil", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return;
        }

        // Only the vehicle is removed; calculation records keep their own copy of chassis, plate
        // and consumption, so history stays intact.
        _vehicles.Remove(vehicle);
        _dataStore.SaveVehicles(_vehicles);
        // Runs after removal, so the grid already sees no selection; RefreshVehicleSources then
        // clears the combo box if the deleted vehicle was selected there.
        ClearVehicle_Click(sender, e);
        RefreshVehicleSources();
        SetStatus("Araç silindi. Geçmiş hesap kayıtları korundu.");
    }

    /// <summary>
    /// The result is cleared first because it belonged to the previous vehicle.
    /// </summary>
    private void VehicleComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        _lastResult = null;
        var vehicle = VehicleComboBox.SelectedItem as Vehicle;
        if (vehicle is null)
        {
            SelectedVehicleInfo.Text = "Önce araç kaydı oluşturun.";
        }
        else
        {
            SelectedVehicleInfo.Text = $"Şase: {vehicle.ChassisNumber}\nYakıt: {vehicle.FuelType}  •  Tüketim: {vehicle.ConsumptionPer100Km:N2} L/100 km";
            // Skipped during construction; the constructor restores the plan itself once loading
            // is complete.
            if (_isInitialized)
            {
                RestoreLastPlanForVehicle(vehicle);
            }
        }
    }

    /// <summary>
    /// Refills the plan form from a record: the one passed in, or else the newest record whose
    /// chassis number matches, or else the newest one linked by VehicleId. The Id fallback finds
    /// records saved before the vehicle's chassis number was edited. With no record at all the form
    /// gets a default 30-day, Monday-to-Friday, one-shift, seven-hour plan and an empty result.
    /// </summary>
    private void RestoreLastPlanForVehicle(Vehicle vehicle, CalculationRecord? requestedRecord = null)
    {
        var lastRecord = requestedRecord ?? _records
            .Where(record => record.ChassisNumber.Equals(vehicle.ChassisNumber, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(record => record.CreatedAt)
            .FirstOrDefault();

        lastRecord ??= _records
            .Where(record => record.VehicleId == vehicle.Id)
            .OrderByDescending(record => record.CreatedAt)
            .FirstOrDefault();

        // Blocks DateRangeChanged and WeekdayChanged while the pickers and check boxes are set
        // below; the finally block clears the flag even if a step throws.
        _isRestoringPlan = true;
        try
        {
            if (lastRecord is null)
            {
                StartDatePicker.SelectedDate = DateTime.Today;
                EndDatePicker.SelectedDate = DateTime.Today.AddDays(30);
                ShiftsTextBox.Text = "1";
                HoursTextBox.Text = "7";
                KilometersTextBox.Clear();
                FuelPriceTextBox.Clear();
                ContingencyTextBox.Text = "0";
                SetWeekdaySelections(new[]
                {
                    DayOfWeek.Monday,
                    DayOfWeek.Tuesday,
                    DayOfWeek.Wednesday,
                    DayOfWeek.Thursday,
                    DayOfWeek.Friday
                });

                // Called directly because the guarded event handlers ignored the picker and
                // weekday changes above.
                GenerateDates();
                ClearResult();
                SetStatus($"{vehicle.DisplayName} için yeni plan hazır.");
                return;
            }

            StartDatePicker.SelectedDate = lastRecord.StartDate;
            EndDatePicker.SelectedDate = lastRecord.EndDate;
            // DisplayDate moves each calendar to the restored month, which may differ from the
            // current one.
            StartDatePicker.DisplayDate = lastRecord.StartDate;
            EndDatePicker.DisplayDate = lastRecord.EndDate;

            ShiftsTextBox.Text = lastRecord.ShiftsPerDay.ToString(_culture);
            HoursTextBox.Text = lastRecord.HoursPerShift.ToString("0.##", _culture);
            KilometersTextBox.Text = lastRecord.KilometersPerShift.ToString("0.##", _culture);
            FuelPriceTextBox.Text = lastRecord.FuelPricePerLiter.ToString("0.##", _culture);
            ContingencyTextBox.Text = lastRecord.ContingencyPercent.ToString("0.##", _culture);

            // Weekdays come from the saved dates, e.g. saved dates that are all Mondays and
            // Wednesdays check only those two boxes.
            var restoredDateSet = lastRecord.SelectedDates.Select(date => date.Date).ToHashSet();
            var restoredWeekdays = restoredDateSet.Select(date => date.DayOfWeek).ToHashSet();
            SetWeekdaySelections(restoredWeekdays);
            // Regenerates every date of those weekdays in the range; the loop below then ticks
            // only the saved ones, so a day unticked before saving stays unticked.
            GenerateDates();

            foreach (var date in _selectableDates)
            {
                date.IsSelected = restoredDateSet.Contains(date.Date);
            }

            // IsSelected is set directly on the items, so the control is refreshed to show the new
            // tick states.
            DatesItemsControl.Items.Refresh();
            UpdateSelectedDayCount();

            // Assigned after GenerateDates, which sets _lastResult to null; the reverse order
            // would lose the restored result.
            _lastResult = lastRecord.Result;
            DisplayResult(lastRecord.Result);
            SetStatus($"{vehicle.DisplayName} için kayıtlı plan eksiksiz yüklendi ({lastRecord.Period}).");
        }
        finally
        {
            _isRestoringPlan = false;
        }
    }

    /// <summary>
    /// All seven boxes are set, so any weekday not in the input is unchecked.
    /// </summary>
    private void SetWeekdaySelections(IEnumerable<DayOfWeek> weekdays)
    {
        var selectedWeekdays = weekdays.ToHashSet();
        MondayCheckBox.IsChecked = selectedWeekdays.Contains(DayOfWeek.Monday);
        TuesdayCheckBox.IsChecked = selectedWeekdays.Contains(DayOfWeek.Tuesday);
        WednesdayCheckBox.IsChecked = selectedWeekdays.Contains(DayOfWeek.Wednesday);
        ThursdayCheckBox.IsChecked = selectedWeekdays.Contains(DayOfWeek.Thursday);
        FridayCheckBox.IsChecked = selectedWeekdays.Contains(DayOfWeek.Friday);
        SaturdayCheckBox.IsChecked = selectedWeekdays.Contains(DayOfWeek.Saturday);
        SundayCheckBox.IsChecked = selectedWeekdays.Contains(DayOfWeek.Sunday);
    }

    private void ClearResult()
    {
        ResultDaysText.Text = "-";
        ResultShiftsText.Text = "-";
        ResultHoursText.Text = "-";
        ResultKmText.Text = "-";
        ResultLitersText.Text = "-";
        ResultBaseCostText.Text = "-";
        ResultContingencyText.Text = "-";
        // The total shows a zero amount while the other fields show a dash; _lastResult is cleared
        // so no foreign amount is computed from an old result.
        ResultGrandTotalText.Text = "0,00 TL";
        ResultForeignTotalText.Text = "—";
        _lastResult = null;
    }

    /// <summary>
    /// Ignores picker changes made during construction or plan restore, which call GenerateDates
    /// themselves.
    /// </summary>
    private void DateRangeChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_isInitialized && !_isRestoringPlan)
        {
            GenerateDates();
        }
    }

    private void WeekdayChanged(object sender, RoutedEventArgs e)
    {
        if (_isInitialized && !_isRestoringPlan)
        {
            GenerateDates();
        }
    }

    private void GenerateDates_Click(object sender, RoutedEventArgs e) => GenerateDates();

    /// <summary>
    /// Rebuilds the date list from the picker range and the checked weekdays; if either picker is
    /// empty it does nothing, and a reversed range or one over 3660 days shows a warning and keeps
    /// the old list. For example, a range from a Monday to the next Sunday with Monday to Friday
    /// checked adds five dates. Any earlier result is dropped because the day count may have
    /// changed.
    /// </summary>
    private void GenerateDates()
    {
        if (StartDatePicker.SelectedDate is not DateTime start || EndDatePicker.SelectedDate is not DateTime end)
        {
            return;
        }

        if (end.Date < start.Date)
        {
            ShowInputError("Bitiş tarihi başlangıç tarihinden önce olamaz.");
            return;
        }

        if ((end.Date - start.Date).TotalDays > 3660)
        {
            ShowInputError("Tarih aralığı en fazla 10 yıl olabilir.");
            return;
        }

        var selectedWeekdays = GetSelectedWeekdays();

        // Earlier ticks are lost here; callers that need them back, like
        // RestoreLastPlanForVehicle, reapply them after this call.
        _selectableDates.Clear();
        for (var day = start.Date; day <= end.Date; day = day.AddDays(1))
        {
            if (selectedWeekdays.Contains(day.DayOfWeek))
            {
                _selectableDates.Add(new SelectableDate(day));
            }
        }

        UpdateSelectedDayCount();
        _lastResult = null;
    }

    private HashSet<DayOfWeek> GetSelectedWeekdays()
    {
        var weekdays = new HashSet<DayOfWeek>();
        // IsChecked is a nullable bool, so only an explicit true counts; an indeterminate box is
        // treated as unchecked.
        if (MondayCheckBox.IsChecked == true) weekdays.Add(DayOfWeek.Monday);
        if (TuesdayCheckBox.IsChecked == true) weekdays.Add(DayOfWeek.Tuesday);
        if (WednesdayCheckBox.IsChecked == true) weekdays.Add(DayOfWeek.Wednesday);
        if (ThursdayCheckBox.IsChecked == true) weekdays.Add(DayOfWeek.Thursday);
        if (FridayCheckBox.IsChecked == true) weekdays.Add(DayOfWeek.Friday);
        if (SaturdayCheckBox.IsChecked == true) weekdays.Add(DayOfWeek.Saturday);
        if (SundayCheckBox.IsChecked == true) weekdays.Add(DayOfWeek.Sunday);

        return weekdays;
    }

    /// <summary>
    /// A tick change alters the day count, so the previous result no longer matches the plan.
    /// </summary>
    private void DateCheckBox_Click(object sender, RoutedEventArgs e)
    {
        UpdateSelectedDayCount();
        _lastResult = null;
    }

    /// <summary>
    /// Unlike DateCheckBox_Click, the bulk select and clear handlers leave _lastResult as it is.
    /// </summary>
    private void SelectAllDates_Click(object sender, RoutedEventArgs e)
    {
        foreach (var item in _selectableDates) item.IsSelected = true;
        DatesItemsControl.Items.Refresh();
        UpdateSelectedDayCount();
    }

    private void ClearDates_Click(object sender, RoutedEventArgs e)
    {
        foreach (var item in _selectableDates) item.IsSelected = false;
        DatesItemsControl.Items.Refresh();
        UpdateSelectedDayCount();
    }

    private void UpdateSelectedDayCount()
    {
        SelectedDayCountText.Text = $"{_selectableDates.Count(date => date.IsSelected)} gün seçili";
    }

    private void Calculate_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            _lastResult = Calculate();
            DisplayResult(_lastResult);
            SetStatus("Yakıt bütçesi hesaplandı.");
        }
        catch (Exception ex)
        {
            ShowInputError(ex.Message);
        }
    }

    /// <summary>
    /// Builds the request from the selected vehicle's consumption and the form fields, throwing
    /// ArgumentException with the field's name on the first invalid input. A blank contingency
    /// counts as 0, while blank shifts, hours, kilometres or price fail. The selected day count is
    /// not checked, so zero selected days is passed on to FuelCalculator.
    /// </summary>
    private CalculationResult Calculate()
    {
        if (VehicleComboBox.SelectedItem is not Vehicle vehicle)
        {
            throw new ArgumentException("Hesaplama için bir araç seçin.");
        }

        var request = new CalculationRequest
        {
            SelectedDayCount = _selectableDates.Count(date => date.IsSelected),
            ShiftsPerDay = ParsePositiveInt(ShiftsTextBox.Text, "Günlük vardiya sayısı"),
            HoursPerShift = ParsePositiveDecimal(HoursTextBox.Text, "Vardiya süresi"),
            KilometersPerShift = ParsePositiveDecimal(KilometersTextBox.Text, "Vardiya başına kilometre"),
            ConsumptionPer100Km = vehicle.ConsumptionPer100Km,
            FuelPricePerLiter = ParsePositiveDecimal(FuelPriceTextBox.Text, "Litre fiyatı"),
            ContingencyPercent = ParseNonNegativeDecimal(ContingencyTextBox.Text, "Güvenlik payı")
        };

        return FuelCalculator.Calculate(request);
    }

    /// <summary>
    /// The day count is taken from the current date list rather than from the result. The
    /// interpolated formats use the thread's current culture, not _culture.
    /// </summary>
    private void DisplayResult(CalculationResult result)
    {
        ResultDaysText.Text = $"{_selectableDates.Count(date => date.IsSelected):N0} gün";
        ResultShiftsText.Text = $"{result.TotalShifts:N0} vardiya";
        ResultHoursText.Text = $"{result.TotalHours:N2} saat";
        ResultKmText.Text = $"{result.TotalKilometers:N2} km";
        ResultLitersText.Text = $"{result.RequiredLiters:N2} litre";
        ResultBaseCostText.Text = $"{result.BaseCost:N2} TL";
        ResultContingencyText.Text = $"{result.ContingencyAmount:N2} TL";
        ResultGrandTotalText.Text = $"{result.GrandTotal:N2} TL";
        UpdateForeignAmounts(result);
    }

    /// <summary>
    /// With no usable rate the result shows a dash; otherwise the TL total is converted by
    /// CurrencyConverter for the selected currency.
    /// </summary>
    private void UpdateForeignAmounts(CalculationResult result)
    {
        var rate = TryParseOptionalRate(ExchangeRateTextBox.Text);

        var currency = GetSelectedCurrency();
        ResultForeignTotalText.Text = rate > 0
            ? $"≈ {CurrencyConverter.TlToForeign(result.GrandTotal, rate):N2} {currency}"
            : "—";
    }

    /// <summary>
    /// Returns before initialization because selection events can fire while the window is still
    /// being built. The rate box is filled with the stored rate for the newly chosen currency under
    /// the loading flag, so its TextChanged does not save it; the settings are then saved once,
    /// which records the chosen currency.
    /// </summary>
    private void CurrencyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_isInitialized)
        {
            return;
        }

        _isLoadingCurrencySettings = true;
        try
        {
            UpdateExchangeRateLabel();
            var storedRate = GetStoredRateForCurrency(GetSelectedCurrency());
            ExchangeRateTextBox.Text = storedRate.HasValue
                ? storedRate.Value.ToString("0.##", _culture)
                : string.Empty;
        }
        finally
        {
            _isLoadingCurrencySettings = false;
        }

        if (_lastResult is not null)
        {
            UpdateForeignAmounts(_lastResult);
        }

        SaveCurrencySettings();
    }

    /// <summary>
    /// Every edit of the rate box immediately updates the foreign amount and rewrites the settings
    /// file.
    /// </summary>
    private void ExchangeRateTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (!_isInitialized || _isLoadingCurrencySettings)
        {
            return;
        }

        if (_lastResult is not null)
        {
            UpdateForeignAmounts(_lastResult);
        }

        SaveCurrencySettings();
    }

    /// <summary>
    /// Runs in the constructor before _isInitialized is set, so SelectCurrency's selection event
    /// returns early and this method sets the label and rate box itself.
    /// </summary>
    private void LoadCurrencySettings()
    {
        _settings = _dataStore.LoadSettings();

        _isLoadingCurrencySettings = true;
        try
        {
            SelectCurrency(_settings.SelectedCurrency);
            UpdateExchangeRateLabel();
            var storedRate = GetStoredRateForCurrency(GetSelectedCurrency());
            ExchangeRateTextBox.Text = storedRate.HasValue
                ? storedRate.Value.ToString("0.##", _culture)
                : string.Empty;
        }
        finally
        {
            _isLoadingCurrencySettings = false;
        }
    }

    /// <summary>
    /// Stores the typed rate under the selected currency; any currency other than EUR goes into
    /// UsdRate. An empty, unparsable or non-positive entry stores null, so clearing the box also
    /// removes the saved rate.
    /// </summary>
    private void SaveCurrencySettings()
    {
        if (!_isInitialized || _isLoadingCurrencySettings)
        {
            return;
        }

        var currency = GetSelectedCurrency();
        var rate = TryParseOptionalRate(ExchangeRateTextBox.Text);

        _settings.SelectedCurrency = currency;

        if (currency == "EUR")
        {
            _settings.EurRate = rate > 0 ? rate : null;
        }
        else
        {
            _settings.UsdRate = rate > 0 ? rate : null;
        }

        _dataStore.SaveSettings(_settings);
    }

    private void UpdateExchangeRateLabel()
    {
        ExchangeRateLabel.Text = GetSelectedCurrency() == "USD" ? "1 USD = ? TL" : "1 EUR = ? TL";
    }

    private string GetSelectedCurrency()
    {
        // With no item selected the currency is taken as EUR.
        return (CurrencyComboBox.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "EUR";
    }

    /// <summary>
    /// Matches item text ignoring case; an unknown stored value selects the first item.
    /// </summary>
    private void SelectCurrency(string currency)
    {
        foreach (var item in CurrencyComboBox.Items.OfType<ComboBoxItem>())
        {
            if (string.Equals(item.Content?.ToString(), currency, StringComparison.OrdinalIgnoreCase))
            {
                CurrencyComboBox.SelectedItem = item;
                return;
            }
        }

        CurrencyComboBox.SelectedIndex = 0;
    }

    /// <summary>
    /// Every currency except USD reads the EUR rate.
    /// </summary>
    private decimal? GetStoredRateForCurrency(string currency)
    {
        return currency == "USD"
            ? _settings.UsdRate
            : _settings.EurRate;
    }

    /// <summary>
    /// Reads the exchange rate without throwing: blank, unparsable, zero or negative input all give
    /// 0, which callers treat as "no rate".
    /// </summary>
    private decimal TryParseOptionalRate(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return 0m;
        }

        // A dot counts as the tr-TR group separator only beside a decimal comma; alone it fails
        // here and is read as a decimal point below.
        var style = text.Contains(',') ? NumberStyles.Number : NumberStyles.Number & ~NumberStyles.AllowThousands;
        if (decimal.TryParse(text, style, _culture, out var parsed))
        {
            return parsed > 0 ? parsed : 0m;
        }

        if (decimal.TryParse(text.Trim().Replace('.', ','), NumberStyles.Number, _culture, out parsed))
        {
            return parsed > 0 ? parsed : 0m;
        }

        return 0m;
    }

    /// <summary>
    /// Recalculates from the current inputs instead of reusing _lastResult, so the saved result
    /// always matches the saved inputs; invalid input throws before any record is created.
    /// </summary>
    private void SaveCalculation_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (VehicleComboBox.SelectedItem is not Vehicle vehicle)
            {
                throw new ArgumentException("Hesaplama için bir araç seçin.");
            }

            if (StartDatePicker.SelectedDate is not DateTime start || EndDatePicker.SelectedDate is not DateTime end)
            {
                throw new ArgumentException("Başlangıç ve bitiş tarihlerini seçin.");
            }

            var result = Calculate();
            DisplayResult(result);
            _lastResult = result;

            // Vehicle details are copied into the record, so the history still shows the values
            // used even after the vehicle is edited or deleted.
            var record = new CalculationRecord
            {
                VehicleId = vehicle.Id,
                ChassisNumber = vehicle.ChassisNumber,
                Plate = vehicle.Plate,
                BrandModel = $"{vehicle.Brand} {vehicle.Model}".Trim(),
                FuelType = vehicle.FuelType,
                ConsumptionPer100Km = vehicle.ConsumptionPer100Km,
                StartDate = start.Date,
                EndDate = end.Date,
                SelectedDates = _selectableDates.Where(date => date.IsSelected).Select(date => date.Date).ToList(),
                ShiftsPerDay = ParsePositiveInt(ShiftsTextBox.Text, "Günlük vardiya sayısı"),
                HoursPerShift = ParsePositiveDecimal(HoursTextBox.Text, "Vardiya süresi"),
                KilometersPerShift = ParsePositiveDecimal(KilometersTextBox.Text, "Vardiya başına kilometre"),
                FuelPricePerLiter = ParsePositiveDecimal(FuelPriceTextBox.Text, "Litre fiyatı"),
                ContingencyPercent = ParseNonNegativeDecimal(ContingencyTextBox.Text, "Güvenlik payı"),
                Result = result
            };

            // Inserting at index 0 keeps the in-memory list newest first, the same order it was
            // sorted into at load.
            _records.Insert(0, record);
            _dataStore.SaveRecords(_records);
            RefreshRecords();
            SetStatus($"Hesap kaydedildi: {record.GrandTotalDisplay}");
            MessageBox.Show("Hesaplama geçmişe kaydedildi.", "Kayıt Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            ShowInputError(ex.Message);
        }
    }

    private void LoadRecord_Click(object sender, RoutedEventArgs e)
    {
        LoadSelectedHistoryRecord();
    }

    private void RecordsGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        LoadSelectedHistoryRecord();
    }

    /// <summary>
    /// Finds the record's vehicle by chassis number first and by VehicleId second. Setting the
    /// combo box may itself restore the vehicle's newest plan through the selection event; the
    /// explicit call after it then loads the chosen record, and also covers the case where the
    /// vehicle was already selected and no event fires.
    /// </summary>
    private void LoadSelectedHistoryRecord()
    {
        if (RecordsGrid.SelectedItem is not CalculationRecord record)
        {
            ShowInputError("Yüklemek için geçmişten bir hesap kaydı seçin.");
            return;
        }

        var vehicle = _vehicles.FirstOrDefault(item => item.ChassisNumber.Equals(record.ChassisNumber, StringComparison.OrdinalIgnoreCase))
                      ?? _vehicles.FirstOrDefault(item => item.Id == record.VehicleId);

        if (vehicle is null)
        {
            ShowInputError("Bu kaydın aracı silinmiş. Önce aynı şase numarasıyla aracı yeniden kaydedin.");
            return;
        }

        VehicleComboBox.SelectedItem = vehicle;
        RestoreLastPlanForVehicle(vehicle, record);
        // Switches the tab control to its second tab.
        MainTabs.SelectedIndex = 1;
    }

    private void DeleteRecord_Click(object sender, RoutedEventArgs e)
    {
        if (RecordsGrid.SelectedItem is not CalculationRecord record)
        {
            ShowInputError("Silmek için bir hesap kaydı seçin.");
            return;
        }

        if (MessageBox.Show("Seçili hesap kaydı silinsin mi?", "Kaydı Sil", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return;
        }

        _records.Remove(record);
        _dataStore.SaveRecords(_records);
        RefreshRecords();

        // Reloads the form so it no longer shows a deleted plan: the vehicle's newest remaining
        // record, or the default plan if none is left.
        if (VehicleComboBox.SelectedItem is Vehicle selectedVehicle)
        {
            RestoreLastPlanForVehicle(selectedVehicle);
        }

        SetStatus("Hesap kaydı silindi.");
    }

    private void ExportCsv_Click(object sender, RoutedEventArgs e)
    {
        if (_records.Count == 0)
        {
            ShowInputError("Dışa aktarılacak hesap kaydı bulunmuyor.");
            return;
        }

        var dialog = new SaveFileDialog
        {
            Title = "Yakıt maliyet raporunu kaydet",
            Filter = "CSV dosyası (*.csv)|*.csv",
            FileName = $"Yakit_Maliyet_Raporu_{DateTime.Now:yyyyMMdd}.csv",
            DefaultExt = ".csv"
        };

        // ShowDialog returns a nullable bool, so a closed or cancelled dialog (false or null)
        // exits without writing.
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            CsvExporter.Export(dialog.FileName, _records);
            SetStatus($"Rapor kaydedildi: {dialog.FileName}");
            MessageBox.Show("CSV raporu oluşturuldu. Dosyayı Excel ile açabilirsiniz.", "Rapor Hazır", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Rapor oluşturulamadı: {ex.Message}", "Rapor Hatası", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Zero and negative values throw with the field name in the message, which the click handlers
    /// show as a warning.
    /// </summary>
    private decimal ParsePositiveDecimal(string text, string field)
    {
        var value = ParseDecimal(text, field);
        if (value <= 0)
        {
            throw new ArgumentException($"{field} sıfırdan büyük olmalıdır.");
        }

        return value;
    }

    private decimal ParseNonNegativeDecimal(string text, string field)
    {
        // Blank input counts as 0 instead of failing.
        var value = string.IsNullOrWhiteSpace(text) ? 0m : ParseDecimal(text, field);
        if (value < 0)
        {
            throw new ArgumentException($"{field} negatif olamaz.");
        }

        return value;
    }

    /// <summary>
    /// Reads input with tr-TR rules first, where a comma is the decimal separator and a dot a group
    /// separator only beside that comma. A lone dot fails there and is then read as a decimal point.
    /// </summary>
    private decimal ParseDecimal(string text, string field)
    {
        // For example, "1.234,5" contains a comma and is read as 1234.5.
        var style = text.Contains(',') ? NumberStyles.Number : NumberStyles.Number & ~NumberStyles.AllowThousands;
        if (decimal.TryParse(text, style, _culture, out var value))
        {
            return value;
        }

        // For example, "12.5" fails the first attempt and becomes "12,5", i.e. 12.5; "1.234" with
        // no comma likewise becomes 1.234, not 1234.
        if (decimal.TryParse(text.Trim().Replace('.', ','), NumberStyles.Number, _culture, out value))
        {
            return value;
        }

        throw new ArgumentException($"{field} için geçerli bir sayı girin.");
    }

    /// <summary>
    /// Parsed without a culture argument, so it uses the thread's current culture; "7,5" or a blank
    /// value fails and throws.
    /// </summary>
    private static int ParsePositiveInt(string text, string field)
    {
        if (!int.TryParse(text, out var value) || value <= 0)
        {
            throw new ArgumentException($"{field} pozitif tam sayı olmalıdır.");
        }

        return value;
    }

    private string GetSelectedFuelType()
    {
        // With no item selected the fuel type falls back to "Dizel".
        return (FuelTypeComboBox.SelectedItem as ComboBoxItem)?.Content?.ToString() ?? "Dizel";
    }

    /// <summary>
    /// An unknown stored fuel type selects the first item, and saving the vehicle again would store
    /// that item instead.
    /// </summary>
    private void SelectFuelType(string fuelType)
    {
        foreach (var item in FuelTypeComboBox.Items.OfType<ComboBoxItem>())
        {
            if (string.Equals(item.Content?.ToString(), fuelType, StringComparison.OrdinalIgnoreCase))
            {
                FuelTypeComboBox.SelectedItem = item;
                return;
            }
        }

        FuelTypeComboBox.SelectedIndex = 0;
    }

    private void SetStatus(string message) => StatusText.Text = message;

    private static void ShowInputError(string message)
    {
        MessageBox.Show(message, "Bilgileri Kontrol Edin", MessageBoxButton.OK, MessageBoxImage.Warning);
    }
}
