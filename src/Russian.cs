/// <summary>
/// Holds Russian interface text as static strings: tooltips for arithmetic, power and shift
/// operations, the fill and clear buttons, number formats, options and the permutation, arrangement
/// and combination formulas, plus operand and result descriptions and a few captions. No code runs
/// here; only text.
/// </summary>
internal static class Russian {
    /// <summary>
    /// The first two entries also describe a Shift-click variant, increment and decrement.
    /// </summary>
    public static string[] oprTips = {
	    "Сложить (a + b), Shift - Увеличить (++)",
        "Вычесть (a - b), Shift - Уменьшить (--)",
        "Умножить (a * b)",
        "Делить (a / b)",
        "Остаток (a % b)"
    };
    public static string[] plsTips = {
	    "В степень (a ** b)",
        "Сдвиг налево (a << b), Shift: _ << 1",
        "Сдвиг направо (a >> b), Shift: _ >> 1"
    };
    /// <summary>
    /// The third entry holds a {0} placeholder, as does remTip2 below; keep it when editing either
    /// text.
    /// </summary>
    public static string[] butTips = {
	    "Заполнить в другом формате (Shift - Для текущего)",
        "Очистить все числа (Ctrl - Текущее)",
        "Закрыть окно (Shift - {0}. Alt - Новое окно)"
    };
    public static string[] forTips = {
	    "В шестнадцатеричном формате (16)",
        "В десятичном формате (10)",
        "В восьмеричном формате (8)",
        "В двоичном формате (2)"
    };
    /// <summary>
    /// The trailing comma after the last element is legal in a C# array initializer and adds no
    /// element.
    /// </summary>
    public static string[] optTips = {
	    "Автоматически заполнять в другом формате (второй набор)",
        "Заполнять с пробелами (второй набор)",
        "Ввести числа во второй набор (нижний, в формате hex...)",
        "Использовать два набора (верхний и нижний) для расчётов",
        "Нули справа как e:N",
    };
    public static string[] cmbTips = {
	    "Перестановки: P(n) = n!",
        "Размещения: A(n, k) = n! / (n - k)!",
        "Сочетания: C(n, k) = n! / ((n - k)! * k!)"
    };
    public static string fstTip1 = "1-ый операнд (десятичный)";
    public static string fstTip2 = "1-ый операнд (hex ... bin)";
    public static string sndTip1 = "2-ой операнд (десятичный)";
    public static string sndTip2 = "2-ой операнд (hex ... bin)";
    public static string rltTip1 = " = результат (десятичный)";
    public static string rltTip2 = " = результат (hex ... bin)";
    public static string oprTip1 = "Последняя операция";
    public static string remTip2 = "Остаток (2-ое число): {0}";
    public static string cntTip1 = "Количество знаков в текущем представлении";
    public static string secTip2 = "Использовать второй набор для расчётов (или Shift-Клик)";
    public static string extTip1 = "Перезапустить";
    public static string extTip2 = "Полностью";
    public static string ShowTime = "Время: ";
    public static string theText = "Большие натуральные числа (64)";
}
