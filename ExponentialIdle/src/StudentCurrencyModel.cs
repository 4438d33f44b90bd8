/*
 * Additive σ currency whose balance is Students.Amount minus UsedAmount; a write solves for
 * UsedAmount, so setting 15 with an Amount of 20 gives a UsedAmount of 5.
 */
namespace ExponentialIdle
{
	public class StudentCurrencyModel : AdditiveCurrencyModel
	{
		public StudentCurrencyModel(Students students) : base("σ", "\\sigma", typeof(StudentCurrencyModel).Name, false, 0, 1)
		{
			_students = students;
		}

		private readonly Students _students;

		public override BigNumber Value { get => _students.Amount - _students.UsedAmount; set => _students.UsedAmount = _students.Amount - value; }
	}
}
