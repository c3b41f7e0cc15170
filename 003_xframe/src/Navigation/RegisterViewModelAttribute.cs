/*
 * Class-only attribute that records one view model type, readable through ViewModelType; only the
 * constructor can set it.
 */
using System;
using xframe.ViewModel;

namespace xframe.Navigation {
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterViewModelAttribute : Attribute {
        public Type ViewModelType { get; private set; }

        public RegisterViewModelAttribute(Type viewModelType) {
            this.ViewModelType = viewModelType;
        }
    }
}
